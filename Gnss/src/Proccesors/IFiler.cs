/*
 * Holds two settable flags, InitFs and IsFwUploading.
 */
namespace Gnss.Proccesors
  {
  public interface IFiler
    {
    bool InitFs { get; set; }
    bool IsFwUploading { get; set; }
    }
  }
