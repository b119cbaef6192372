/*
 * Supplies two lookups for parameter forms: a fixed list of datum identifiers split into a list,
 * and a search that places renamed controls into named ContentPresenters of a loaded element tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gnss;
using NetFwBase;
using Utilities;

namespace ParametersBuilder
{
  public class Helper
  {
    /// <summary>
    /// One datum identifier per line of the verbatim string.
    /// </summary>
    private const string Datums = @"USER
P90
W84
W72
ADI-M
ADI-E
ADI-F
ADI-A
ADI-C
ADI-D
ADI-B
AFG
ARF-M
ARF-A
ARF-H
ARF-B
ARF-C
ARF-D
ARF-E
ARF-F
ARF-G
ARS-M
ARS-A
ARS-B
PHA
BID
CAP
CGE
DAL
EUR_F
EUR_T
LEH
LIB
MAS
MER
MIN-A
MIN-B
MPO
NSD
OEG
PTB
PTN
SCK
SRL
VOR
AIN-A
AIN-B
BAT
EUR-H
HKD
HTN
IND-B
IND-I
INF-A
ING-A
ING-B
INH-A
IDN
KAN
KEA
NAH-A
NAH-B
NAH-C
FAH
QAT
SOA
TIL
TOY-M
TOY-A
TOY-B
TOY-C
AUA
AUG
EST
EUR-M
EUR-A
EUR-E
EUR-G
EUR-K
EUR-B
EUR-I
EUR-J
EUR-L
EUR-C
EUR-D
EUS
HJO
IRL
OGB-M
OGB-A
OGB-B
OGB-C
OGB-D
MOD
SPK-A
SPK-B
SPK-C
SPK-D
SPK-E
SPK-F
SPK-G
SPK-0
CCD
CAC
NAS-C
NAS-B
NAS-A
NAS-D
NAS-V
NAS-W
NAS-Q
NAS-R
NAS-E
NAS-F
NAS-G
NAS-H
NAS-I
NAS-J
NAS-O
NAS-P
NAS-N
NAS-T
NAS-U
NAS-L
NAR-A
NAR-E
NAR-B
NAR-C
NAR-H
NAR-D
BOO
CAI
CHU
COA
PRP-M
PRP-A
PRP-B
PRP-C
PRP-D
PRP-E
PRP-F
PRP-G
PRP-H
HIT
SAN-M
SAN-A
SAN-B
SAN-C
SAN-D
SAN-E
SAN-F
SAN-J
SAN-G
SAN-H
SAN-I
SAN-K
SAN-L
ZAN
AIA
ASC
SHB
BER
DID
FOT
GRA
ISG
LCF
ASM
NAP
FLO
PLN
POS
PUR
QUO
SAO
SAP
SGM
TDC
ANO
GAA
IST
KEG
MIK
REU
AMA
ATF
TRN
ASQ
IBE
CAO
CHI
GIZ
EAS
GEO
GUA
DOB
JOH
KUS
LUZ-A
LUZ-B
MID
OHA-M
OHA-A
OHA-B
OHA-C
OHA-D
PIT
SAE
MVS
ENW
WAK
BUR
CAZ
EUR-S
GSE
HEN
HER
IND-P
PUK
TAN
VOI
YAC";

    /// <summary>
    /// Each control key is rewritten by replacing s with s1, then turned into an element name by
    /// replacing "/" and "&amp;" with "_", so "/par/a" would be looked up as "_par_a". Only matches
    /// that are ContentPresenters receive the control, and those controls are returned.
    /// </summary>
    public static List<object> ParSearchControls(FrameworkElement root, IControlContainer container, string s, string s1)
    {
			var addedItems = new List<object>();
      foreach (var replacedControl in ControlContainer.ReplaceControls(container.GetControls(), s, s1))
      {
        var replacedKey = replacedControl.Key.Replace("/", "_");
        replacedKey = replacedKey.Replace("&", "_");
        var value = root.FindName(replacedKey);
        if (value is ContentPresenter)
        {
          ((ContentPresenter) value).Content = replacedControl.Value;
					addedItems.Add(replacedControl.Value);
        }
      }
			return addedItems;
    }

    public static List<string> GetDatumIds()
    {
      // Splitting on both "\r\n" and "\n" gives the same list whichever line endings the source
      // file was saved with, and empty entries are dropped.
      return Datums.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }
  }
}
