namespace TELRIVIA.MLSoft.Component.Utility
{
	/// <summary>
	/// Base of the component options (MLComponentSettings). Its own options come with the start-up work.
	/// </summary>
	public class MLComponentSettingsBase
	{
	}
}
