/*
 * Lists option codes, with numeric values following declaration order from zero.
 */
namespace NetInterfaces
{
	/// <summary>
	/// Код опции.
	/// </summary>
	public enum ServiceCode
	{
		AINTV,
		BEEP,
		ISRV,
		KEY,
		LIMMEM,
		MAXAINTV,
		MAXPROT,
		MAXRATE,
		MAXSAT,
		MEM,
		OPT,
		ORNTTRCK,
		PWR,
		RINTV,
		RTLCALC,
		SNRMASK,
		TILTCMP,
		TRGST,
		TRGUND,
		TRIG,
		USEDMEM,
		EXSEBAS,
		FANDIR,
		ELMASK
	}
}
