namespace TELRIVIA.MLV5.Common.Component
{
	/// <summary>
	/// コンポーネントの例外通知（COM クライアントへは MLComponentException として届く）
	/// </summary>
	internal interface IComponentException
	{
		void ExceptionExecute(int nHResult, string sMessage);
	}
}
