/*
 * Holds the component's logging, Windows-font trace logging, graphic command conversion and
 * SasAddress settings, on top of those inherited from MLComponentSettingsBase. Each property reads
 * and writes its backing field directly, with no validation or change check. The constructor
 * starts every flag off, every folder and SasAddress as an empty string, and the drawing count at
 * 0.
 */
using System.Security.Cryptography;
using TELRIVIA.MLSoft.Component.Utility;
namespace TELRIVIA.MLV5.Common.Component
{
	public class MLComponentSettings : MLComponentSettingsBase
	{
		private bool m_bIsLog;
		private string m_sLogFolder;
        private bool m_bIsWindowsFontLog;
        private string m_sWindowsFontLogFolder;
        private int m_nWinFontLogDrawingNumOfTimes;
        private bool m_bIsGraphicCommandConvert;
        private string m_sSasAddress;
		
		public MLComponentSettings ()
		{
			this.m_bIsLog = false;
			this.m_sLogFolder = string.Empty;
			
			this.m_bIsGraphicCommandConvert = false;

			this.m_bIsWindowsFontLog = false;
			this.m_sWindowsFontLogFolder = string.Empty;
			this.m_nWinFontLogDrawingNumOfTimes = 0;

            this.m_sSasAddress = string.Empty;
        }
		
		public bool IsLog
		{
			get
			{
				return this.m_bIsLog;
			}
			set
			{
				this.m_bIsLog = value;
			}
		}
		
		public string LogFolder
		{
			get
			{
				return this.m_sLogFolder;
			}
			set
			{
				this.m_sLogFolder = value;
			}
		}
		
		public bool IsWindowsFontTraceLog
		{
			get
			{
				return this.m_bIsWindowsFontLog;
			}
			set
			{
				this.m_bIsWindowsFontLog = value;
			}
		}
		
		public string WindowsFontTraceLogFolder
		{
			get
			{
				return this.m_sWindowsFontLogFolder;
			}
			set
			{
				this.m_sWindowsFontLogFolder = value;
			}
		}
		
		/// <summary>
		/// Any int, including a negative one, is stored as given.
		/// </summary>
		public int WindowsFontDrawingNumberOfTimes
		{
			get
			{
				return this.m_nWinFontLogDrawingNumOfTimes;
			}
			set
			{
				this.m_nWinFontLogDrawingNumOfTimes = value;
			}
		}
		
		/// <summary>
		/// The only virtual property in this class, so subclasses can override it.
		/// </summary>
		public virtual bool IsGraphicCommandConvert
		{
			get
			{
				return this.m_bIsGraphicCommandConvert;
			}
			set
			{
				this.m_bIsGraphicCommandConvert = value;
			}
		}
		
		public string SasAddress
		{
			get
			{
				return this.m_sSasAddress;
			}
			set
			{
				this.m_sSasAddress = value;
			}
		}
	}
}
