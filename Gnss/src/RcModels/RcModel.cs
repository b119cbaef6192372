
/*
 * Enumerates receiver models. Values follow declaration order, so Unknown is 11 and inserting a
 * member renumbers those after it.
 */
namespace Gnss.RcModels
  {
  public enum RcModel
    {
    Tr1,
    Tr4,
    Sigma,
    JLink,
    Alpha,
    Alpha2,
    GisMo,
    Delta,
    TrVs,
    TrNt,
    Oem,
    Unknown,
    Tr2,
    TrLs,
    TrLs2,
    Tr1M,
    Tr3,
    Omega,
    Tre3L,
    Tre3S,
    Tr_SL4,
    TrLs4,
    DeltaS,
    Tr3S,
    Tr2S,
    Simple,
    Quattro,
    Twain
    }
  }
