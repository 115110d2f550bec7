/*
 * Base for managers that read definition data embedded as assembly resources. The process-wide
 * static ComponentType selects which registered assembly supplies the resources. Those assemblies
 * are public static fields and must be set before a derived manager reads ComponentAssembly.
 */
using System.Reflection;

namespace TELRIVIA.MLV5.Common.Printer
{
    /// <summary>
    /// 定義データを読むマネージャの基底クラス。定義データは各コンポーネントのアセンブリに埋め込まれています。
    /// </summary>
    public abstract class ManagerBase
    {
        /// <summary>コンポーネントの種別（プロセス全体で共通）</summary>
        public static EnumComponentType ComponentType { get; set; }

        public static Assembly m_oMLComponentAssembly;

        public static Assembly m_oMLWebComponentAssembly;

        public static Assembly m_oMLPreviewComponentAssembly;

        /// <summary>
        /// 定義データを埋め込んだアセンブリ（未設定ならこのアセンブリ）
        /// </summary>
        protected static Assembly ComponentAssembly
        {
            get
            {
                Assembly oAssembly = null;
                switch (ComponentType)
                {
                    case EnumComponentType.MLComponent:
                        oAssembly = m_oMLComponentAssembly;
                        break;
                    case EnumComponentType.MLWebComponent:
                        oAssembly = m_oMLWebComponentAssembly;
                        break;
                    case EnumComponentType.MLPreviewComponent:
                        oAssembly = m_oMLPreviewComponentAssembly;
                        break;
                }
                // Falls back to the assembly containing ManagerBase when the component type has no
                // slot (MLWatch) or its field is still null.
                return oAssembly ?? typeof(ManagerBase).Assembly;
            }
        }
    }
}
