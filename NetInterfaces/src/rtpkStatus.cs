/*
 * Holds the state and error code of an RTPK run for one file; ErrorDescription turns the code into
 * text.
 */
namespace NetInterfaces
{
	public struct RtpkStatus
	{
		public string FileName { get; set; }

		public string LastReportFile { get; set; }

		public RtpkState State { get; set; }

		public int ErrorCode { get; set; }

		public string ErrorDescription
		{
			get
			{
				int errorCode = ErrorCode;
				// Codes 40 to 50 share one message. Any other unlisted code returns its number as
				// text, so 7 gives "7".
				switch (errorCode)
				{
					case 0:
						return "no error. Last RTPK run was successful and generated report.";
					case 31:
						return "RTPK tool does not exist or is not executable";
					case 32:
						return "input file for RTPK does not exist or is not readable";
					case 33:
						return "error creating working environment for RTPK (e.g., dedicated working directory or changing there)";
					case 40:
					case 41:
					case 42:
					case 43:
					case 44:
					case 45:
					case 46:
					case 47:
					case 48:
					case 49:
					case 50:
						return "exit code of RTPK tool";
					default:
						return ErrorCode.ToString();
				}
			}
		}

		public bool OptionDisabled { get; set; }
	}
}
