namespace TELRIVIA.MLSoft.Component.Utility
{
	/// <summary>
	/// Component options for the tax rate, the layout checks, the design font and the forced
	/// garbage collection. The constructor sets every option to off, empty or 0.
	/// </summary>
	public class MLComponentSettingsBase
	{
		public MLComponentSettingsBase ()
		{
			this.TaxRate = string.Empty;
			this.AlternativeFont = string.Empty;
			this.DesignDefaultWindowsFontName = string.Empty;
		}

		/// <summary>税率（空でなければ TaxRate プロパティより優先）</summary>
		public string TaxRate { get; set; }

		/// <summary>新しいバージョンのレイアウトファイルをエラーにする</summary>
		public bool IsFileForwardCompatibleError { get; set; }

		/// <summary>発行枚数 0 をエラーにする</summary>
		public bool IsSheetCountError { get; set; }

		/// <summary>代替フォント</summary>
		public string AlternativeFont { get; set; }

		/// <summary>デザインの既定 Windows フォント名</summary>
		public string DesignDefaultWindowsFontName { get; set; }

		/// <summary>デザインの既定 Windows フォントサイズ</summary>
		public double DesignDefaultWindowsFontSize { get; set; }

		/// <summary>フォールバックフォントを使う</summary>
		public bool IsEnableFallBackFont { get; set; }

		/// <summary>強制 GC を行う</summary>
		public bool IsEnableGcCollectForced { get; set; }

		/// <summary>強制 GC のしきい値（MB）</summary>
		public long GcCollectForcedThreshold { get; set; }

		/// <summary>強制 GC を一度だけ行う</summary>
		public bool IsEnableOnlyOnceGcCollect { get; set; }
	}
}
