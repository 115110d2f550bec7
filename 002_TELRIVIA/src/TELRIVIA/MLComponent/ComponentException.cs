/*
 * Raises errors by throwing MLComponentException with the given code and message; MLComponent
 * hands this object to ComponentController.
 */
using TELRIVIA.MLV5.Common.Component;

namespace TELRIVIA.MLComponent
{
	internal class ComponentException : IComponentException
	{
		#region IComponentException メンバ

		public void ExceptionExecute(int nHResult, string sMessage)
		{
			throw new MLComponentException(nHResult, sMessage);
		}

		#endregion
	}
}
