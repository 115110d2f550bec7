/*
 * Marks enum members with a display text, given either as a literal Value or as a ResourceKey
 * looked up through a WPF FrameworkElement. Static helpers map between enum values and those
 * texts. GetEnumDisplayString does the lookup for one value, and both CreateStringsForEnum
 * overloads and GetEnumValue call it, the latter comparing each member's text with the given
 * string. Members without the attribute, and any lookup that throws, give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace TELRIVIA.MLV5
{
    /// <summary>
    /// 列挙型の文字列を定義する属性クラス
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayStringAttribute : Attribute
    {
        #region Fields

        /// <summary> 文字列 </summary>
        private readonly string m_sValue;

        #endregion

        #region Properties

        /// <summary> 文字列 </summary>
        public string Value
        {
            get
            {
                return this.m_sValue;
            }
        }
        /// <summary> リソースキー </summary>
        public string ResourceKey
        {
            // When set, this takes precedence over Value in GetEnumDisplayString.
            set;
            get;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        public DisplayStringAttribute()
        {
        }

        /// <summary>
        /// クラスのコンストラクタ
        /// </summary>
        /// <param name="sValue"> 文字列 </param>
        public DisplayStringAttribute(string sValue)
        {
            this.m_sValue = sValue;
        }
        #endregion

        #region Method

        /// <summary>
        ///  列挙型を文字列リストに変換する
        /// </summary>
        /// <remarks>
        /// 指定した列挙型にDisplayStringAttributeが設定されている場合は設定された値、
        /// それ以外の場合は列挙型の定義名を文字列に変換して返す
        /// </remarks>
        /// <param name="oResource"> 全ての要素リソースを取得するための要素</param>
        /// <param name="oType"> 対象となる列挙型 </param>
        /// <returns> 文字列リスト </returns>
        public static List<string> CreateStringsForEnum(FrameworkElement oResource, Type oType)
        {
            List<string> csStrings = new List<string>();
            if (oType.IsEnum)
            {
                // The public static fields of an enum type are its members; one string is added
                // per member, empty for members without the attribute.
                foreach (FieldInfo oFieldInfo in oType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    csStrings.Add(GetEnumDisplayString(oResource, oType, oFieldInfo.GetValue(null)));
                }

                csStrings.TrimExcess();
            }
            return csStrings;

        }

        /// <summary>
        /// 列挙型を文字列に変換する
        /// </summary>
        /// <remarks>
        /// 指定した列挙型にDisplayStringAttributeが設定されている場合は設定された値、それ以外の場合は列挙型の定義名を文字列に変換して返す
        /// </remarks>
        /// <param name="oResource"> 全ての要素リソースを取得するための要素</param>
        /// <param name="oType"> 対象となる列挙型 </param>
        /// <param name="oEnum"> 列挙型 </param>
        /// <returns> 文字列 </returns>
        public static string CreateStringsForEnum(FrameworkElement oResource, Type oType, object oEnum)
        {
            string sString = string.Empty;
            if (oType.IsEnum)
            {
                sString = GetEnumDisplayString(oResource, oType, oEnum);
            }
            return sString;
        }

        /// <summary>
        /// 文字列を指定した列挙型に変換する
        /// </summary>
        /// <param name="oResource"> 全ての要素リソースを取得するための要素</param>
        /// <param name="oType"> 対象となる列挙型 </param>
        /// <param name="sDisplayString"> 文字列 </param>
        /// <returns> 指定した文字列に該当する列挙値 (該当する列挙型が見つからない場合は null)</returns>
        public static object GetEnumValue(FrameworkElement oResource, Type oType, string sDisplayString)
        {
            // This does not check IsEnum. The first member whose display text equals
            // sDisplayString wins, so later members with a duplicate text are never returned, and
            // an empty string matches the first member whose text is empty.
            foreach (FieldInfo oField in oType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                string sDisplay = GetEnumDisplayString(oResource, oType, oField.GetValue(null));

                if (sDisplayString == sDisplay)
                {
                    return oField.GetValue(null);
                }
            }

            return null;

        }

        /// <summary>
        /// 列挙型を表す文字列に変換する
        /// </summary>
        /// <remarks>
        /// 指定した列挙型にDisplayStringAttributeが設定されている場合は設定された値、
        /// それ以外の場合は空文字列を返す
        /// </remarks>
        /// <param name="oResource"> 全ての要素リソースを取得するための要素</param>
        /// <param name="oType"> 対象となる列挙型 </param>
        /// <param name="oValue"> 列挙型 </param>
        /// <returns> 列挙型を表す文字列</returns>
        public static string GetEnumDisplayString(FrameworkElement oResource, Type oType, object oValue)
        {
            try
            {
                if (oType.IsEnum)
                {
                    foreach (FieldInfo oField in oType.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        // Enum Equals requires the same boxed enum type, so an int holding the
                        // member's number does not match; a null oValue throws here and ends as an
                        // empty result through the catch.
                        if (oValue.Equals(oField.GetValue(null)))
                        {
                            DisplayStringAttribute[] csAttrs = (DisplayStringAttribute[])oField.GetCustomAttributes(typeof(DisplayStringAttribute), false);

                            if (csAttrs == null || csAttrs.Length == 0)
                            {
                                // A matching member without the attribute ends the search, and the
                                // empty string below is returned.
                                break;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(csAttrs[0].ResourceKey))
                                {
                                    return csAttrs[0].Value;
                                }
                                else
                                {
                                    // FindResource throws when the key is not found, which the
                                    // catch turns into an empty string; a resource that is not a
                                    // string gives null.
                                    return oResource.FindResource(csAttrs[0].ResourceKey) as string;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached for non-enum types, unmatched values, members without the attribute and any
            // exception.
            return string.Empty;
        }

        #endregion
    }
}
