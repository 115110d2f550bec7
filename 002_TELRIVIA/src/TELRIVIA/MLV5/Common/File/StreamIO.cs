/*
 * Reads one object from a stream with BinaryFormatter and checks that it has the type given at
 * construction. The stream and type are fixed per instance, and the stream is not closed here.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TELRIVIA.MLV5.Common.File
{
    /// <summary>
    /// ストリームからオブジェクトを読み込むクラス
    /// </summary>
    public class StreamIO
    {
        private readonly Stream m_oStream;
        private readonly Type m_oType;
        private readonly FileFormat m_eFileFormat;

        public StreamIO(Stream oStream, Type oType, FileFormat eFileFormat)
        {
            m_oStream = oStream;
            m_oType = oType;
            m_eFileFormat = eFileFormat;
        }

        /// <summary>
        /// 逆シリアル化する。指定の型でない内容は InvalidDataException。
        /// </summary>
        public object Deserialize()
        {
            if (m_eFileFormat != FileFormat.Binary)
            {
                throw new NotSupportedException();
            }

            object oData = new BinaryFormatter().Deserialize(m_oStream);
            // IsInstanceOfType accepts subclasses of m_oType. A deserialized null also fails this
            // test and throws.
            if (!m_oType.IsInstanceOfType(oData))
            {
                throw new InvalidDataException();
            }
            return oData;
        }
    }
}
