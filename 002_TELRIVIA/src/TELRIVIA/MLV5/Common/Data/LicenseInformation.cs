using TELRIVIA.MLV5.Common.App.Authenticate;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Serialization;

namespace TELRIVIA.MLV5.Common.Data
{
	#region LicenseInformation

	/// <summary>
	/// 認証ファイルから取得した製品ライセンス情報を扱います。
	/// </summary>
	[Serializable()]
	public class LicenseInformation
		: DependencyObject
		, INotifyPropertyChanged
		, ICloneable
	{
		#region Const

		/// <summary>
		/// <see cref="LicenseInformation"/> で使用される定数を定義します。
		/// </summary>
		public class Const
		{
			/// <summary>
			/// ファイルバージョンを表す定数を定義します。
			/// </summary>
			public const int FileVersion = 1;

			/// <summary>
			/// アプリケーションを表す定数を定義します。
			/// </summary>
			public struct Application
			{
				public const string MLComponent = "MLComponent";
				public const string MLWebComponent = "MLWebComponent";
			}
		}

		/// <summary>
		/// <see cref="LicenseInformation"/> で使用される定数を定義します。
		/// </summary>
		private class PrivateConst
		{
			/// <summary>
			/// プロダクト キーを表す定数を定義します。
			/// </summary>
			public const string UserIdFormat = "D";
		}

		#endregion Const

		#region Member

		private int m_nFileVersion = 0;
		private string m_sSerialNumber;
		private string m_sUserID;
		private string m_sApplication;
		private bool m_bAllowColorLayout = false;
		private bool m_bIsTrial = false;
		private DateTime m_dPublicationDate;
		private DateTime m_dExpirationDate;

		private bool m_bIsFalsificated = false; 
		#endregion

		#region Constructor

		/// <summary>
		/// <see cref="LicenseInformation"/> クラスのインスタンスを初期化します。
		/// </summary>
		public LicenseInformation()
		{
			// Defaults are assigned through the properties, so each one raises PropertyChanged. No
			// handler can be attached yet, so nothing is observed.
			FileVersion = Const.FileVersion;

			SerialNumber = string.Empty;

			// Every new instance gets a fresh random UserID. Callers that need a specific key must
			// overwrite it.
			UserID = Guid.NewGuid().ToString(PrivateConst.UserIdFormat);
			Application = Const.Application.MLComponent;

			AllowColorLayout = true;
			IsTrial = false;

			PublicationDate = DateTime.Today;
			// The default expiry is three months from today's date at midnight. It only matters
			// once IsTrial is set true.
			ExpirationDate = DateTime.Today.AddMonths(3);

			IsFalsificated = false;
		}

		#endregion

		#region Property

		/// <summary>
		/// ライセンス ファイルのバージョンを取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public int FileVersion
		{
			get
			{
				return this.m_nFileVersion;
			}
			set
			{
				// Notification is raised only on a real change. Setting the same value again is
				// silent.
				if (value != this.m_nFileVersion)
				{
					this.m_nFileVersion = value;
					this.NotifyPropertyChanged("FileVersion");
				}
			}
		}

		/// <summary>
		/// 製品シリアル番号を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public string SerialNumber
		{
			get
			{
				return this.m_sSerialNumber;
			}
			set
			{
				if (value != this.m_sSerialNumber)
				{
					this.m_sSerialNumber = value;
					this.NotifyPropertyChanged("SerialNumber");
				}
			}
		}

		/// <summary>
		/// 製品 ID を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public string UserID
		{
			get
			{
				return this.m_sUserID;
			}
			set
			{
				if (value != this.m_sUserID)
				{
					this.m_sUserID = value;
					this.NotifyPropertyChanged("UserID");
				}
			}
		}

		/// <summary>
		/// アプリケーション 名を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public string Application
		{
			get
			{
				return this.m_sApplication;
			}
			set
			{
				if (value != this.m_sApplication)
				{
					this.m_sApplication = value;
					this.NotifyPropertyChanged("Application");
				}
			}
		}

		/// <summary>
		/// カラーレイアウトを編集可能かどうかを示す値を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public bool AllowColorLayout
		{
			get
			{
				return this.m_bAllowColorLayout;
			}
			set
			{
				if (value != this.m_bAllowColorLayout)
				{
					this.m_bAllowColorLayout = value;
					this.NotifyPropertyChanged("AllowColorLayout");
				}
			}
		}

		/// <summary>
		/// 体験版かどうかを示す値を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public bool IsTrial
		{
			get
			{
				return this.m_bIsTrial;
			}
			set
			{
				if (value != this.m_bIsTrial)
				{
					this.m_bIsTrial = value;
					this.NotifyPropertyChanged("IsTrial");
				}
			}
		}

		/// <summary>
		/// 製品の発行日を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public DateTime PublicationDate
		{
			get
			{
				return this.m_dPublicationDate;
			}
			set
			{
				if (value != this.m_dPublicationDate)
				{
					this.m_dPublicationDate = value;
					this.NotifyPropertyChanged("PublicationDate");
				}
			}
		}

		/// <summary>
		/// 製品の使用期限を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		public DateTime ExpirationDate
		{
			get
			{
				return this.m_dExpirationDate;
			}
			set
			{
				if (value != this.m_dExpirationDate)
				{
					this.m_dExpirationDate = value;
					this.NotifyPropertyChanged("ExpirationDate");
				}
			}
		}

		/// <summary>
		/// 改竄されているかどうかを示す値を取得または設定します。(Null 非許容)
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		[XmlElement(IsNullable = false)]
		[XmlIgnore()]
		public bool IsFalsificated
		{
			get
			{
				return this.m_bIsFalsificated;
			}
			// The private setter means the flag can only be turned on, through SetFalsificated.
			// Only Clone copies it; nothing in this class clears it.
			private set
			{
				if (value != this.m_bIsFalsificated)
				{
					this.m_bIsFalsificated = value;
					this.NotifyPropertyChanged("IsFalsificated");
				}
			}
		}
		#endregion

		#region Method

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This makes a shallow copy of the property values, and the strings are shared.
		/// PropertyChanged subscribers are not carried over to the copy.
		/// </summary>
		public object Clone()
		{
			return new LicenseInformation
			{
				FileVersion = this.FileVersion,
				SerialNumber = this.SerialNumber,
				UserID = this.UserID,
				Application = this.Application,
				AllowColorLayout = this.AllowColorLayout,
				IsTrial = this.IsTrial,
				PublicationDate = this.PublicationDate,
				ExpirationDate = this.ExpirationDate,
				IsFalsificated = this.IsFalsificated
			};
		}

		/// <summary>
		/// 認証ファイルが改竄されているものとして記録します。
		/// </summary>
		/// <seealso cref="LicenseInformation"/>
		public void SetFalsificated()
		{
			this.IsFalsificated = true;
		}

		/// <summary>
		/// このインスタンスが、使用することができるかどうかを確認します。
		/// </summary>
		/// <param name="Key">プロダクト キー。</param>
		/// <param name="Application">アプリケーション 名。</param>
		/// <returns>検証結果。</returns>
		/// <seealso cref="LicenseInformation"/>
		public EnumAuthenticateResult DoValidate(string Key, string Application)
		{
			return this.DoValidate(true, Key, true, Application, null);
		}

		/// <summary>
		/// このインスタンスが、使用することができるかどうかを確認します。
		/// </summary>
		/// <param name="IsColorLayout">カラーレイアウトの編集を有効にします。</param>
		/// <returns>検証結果。</returns>
		/// <seealso cref="LicenseInformation"/>
		public EnumAuthenticateResult DoValidate(bool IsColorLayout)
		{
			return this.DoValidate(false, string.Empty, false, string.Empty, IsColorLayout);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスの製品シリアル番号として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスの製品シリアル番号として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateSerialNumber(string Value)
		{
			if (String.IsNullOrEmpty(Value))
				return false;

			int nLength = Value.Length;
			// After the null/empty guard, this allows 1 to 8 characters. "12345678" passes and
			// "123456789" fails; the content of the characters is not checked.
			return (0 < nLength && nLength < 9);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスの製品 ID として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスの製品 ID として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateUserID(string Value)
		{
			Guid parsed;
			// The UserID must be in the same "D" format that the constructor generates and the key
			// check parses, e.g. xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx. A brace-wrapped or
			// unhyphenated GUID is rejected.
			return Guid.TryParseExact(Value, PrivateConst.UserIdFormat, out parsed);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスのアプリケーション 名として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスのアプリケーション 名として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateApplication(string Value)
		{
			if (LicenseInformation.Const.Application.MLComponent == Value)
			{
				return true;
			}
			if (LicenseInformation.Const.Application.MLWebComponent == Value)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスのカラーレイアウトを編集可能かどうかを示す値として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <param name="ParsedValue">出力先引数。解析された値。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスのカラーレイアウトを編集可能かどうかを示す値として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateAllowColorLayout(string Value, out bool ParsedValue)
		{
			// bool.TryParse accepts "True" or "False" in any case. Anything else, including "1" or
			// "0", fails and leaves ParsedValue false.
			return bool.TryParse(Value, out ParsedValue);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスの体験版かどうかを示す値として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <param name="ParsedValue">出力先引数。解析された値。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスの体験版かどうかを示す値として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateIsTrial(string Value, out bool ParsedValue)
		{
			return bool.TryParse(Value, out ParsedValue);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスの製品の発行日として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <param name="ParsedValue">出力先引数。解析された値。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスの製品の発行日として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidatePublicationDate(string Value, out DateTime ParsedValue)
		{
			return DoValidateDateTime(Value, out ParsedValue);
		}

		/// <summary>
		/// 指定された文字列が、このインスタンスの製品の使用期限として安全かどうかを確認します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <param name="ParsedValue">出力先引数。解析された値。</param>
		/// <returns><e>True</e> :
		/// 指定された文字列は、このインスタンスの製品の使用期限として安全であることを示す。<e>False</e> :
		/// 上記以外。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		public static bool DoValidateExpirationDate(string Value, out DateTime ParsedValue)
		{
			return DoValidateDateTime(Value, out ParsedValue);
		}

		/// <summary>
		/// <see cref="LicenseInformation.PropertyChanged"/> イベントを発生させ、指定されたプロパティが変更されたことを通知します。
		/// </summary>
		/// <param name="sPropertyName">プロパティ名。</param>
		/// <seealso cref="LicenseInformation"/>
		protected void NotifyPropertyChanged(string sPropertyName)
		{
			// The handler is copied to a local so that a subscriber removed between the null check
			// and the call cannot cause a null invocation.
			var handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(sPropertyName));
			}
		}

		/// <summary>
		/// このインスタンスが、使用することができるかどうかを確認します。
		/// </summary>
		/// <param name="IsCheckKey">プロダクト キーの真正を調べます。</param>
		/// <param name="Key">プロダクト キー。</param>
		/// <param name="IsCheckApplication">アプリケーション 名の真正を調べます。</param>
		/// <param name="Application">アプリケーション 名。</param>
		/// <param name="IsColorLayout">カラーレイアウトの編集を有効にします。</param>
		/// <returns>検証結果。</returns>
		/// <seealso cref="LicenseInformation"/>
		private EnumAuthenticateResult DoValidate(bool IsCheckKey, string Key, bool IsCheckApplication, string Application, bool? IsColorLayout/*カラーライセンスチェックを行うかどうかFlag*/)
		{
			// 改竄されている場合
			if (IsFalsificated)
			{
				return EnumAuthenticateResult.Falsificated;
			}
			// 試用版の期限切れの場合
			if ((IsTrial) && (ExpirationDate <= (DateTime.Today)))
			{
				return EnumAuthenticateResult.Expired;
			}
			if (IsCheckKey)
			{
				// プロダクト キーが不正の場合
				Guid parsed;

				// Both sides are parsed in "D" format, i.e. 32 hex digits in hyphenated groups.
				// The comparison is therefore on Guid values, so upper and lower case hex digits
				// match. A null or malformed Key, or a malformed stored UserID, counts as
				// MismatchedKey and is never reported as an exception.
				if (!System.Guid.TryParseExact(Key, PrivateConst.UserIdFormat, out parsed))
				{
					return EnumAuthenticateResult.MismatchedKey;
				}

				Guid guid;

				if (!System.Guid.TryParseExact(UserID, PrivateConst.UserIdFormat, out guid))
				{
					return EnumAuthenticateResult.MismatchedKey;
				}

				if (parsed != guid)
				{
					return EnumAuthenticateResult.MismatchedKey;
				}
			}
			if (IsCheckApplication)
			{
				// アプリケーション 名が不正の場合
				if (this.Application != Application)
				{
					return EnumAuthenticateResult.MismatchedApplication;
				}
			}
			// When null is passed the colour check is skipped entirely. The key and application
			// overload passes null, and the colour overload skips the key and application checks,
			// so no single public call checks all three.
			if (IsColorLayout != null)
			{
				// ライセンス証明書がカラーを許可していない場合、かつ、MLV が要求を行った場合
				if (!AllowColorLayout && ((bool)IsColorLayout))
				{
					return EnumAuthenticateResult.NotAllowColorLayout;
				}
			}
			// ライセンス有効
			return EnumAuthenticateResult.OK;
		}

		/// <summary>
		/// 指定された日付を解析します。
		/// </summary>
		/// <param name="Value">文字列。</param>
		/// <param name="ParsedValue">解析された値。</param>
		/// <returns><e>True</e> :
		/// 解析に成功しました。<e>False</e> :
		/// 指定された値は解析に失敗しました。
		/// </returns>
		/// <seealso cref="LicenseInformation"/>
		/// <seealso cref="DateTime.TryParseExact(string, string, IFormatProvider, DateTimeStyles, out DateTime)"/>
		private static bool DoValidateDateTime(string Value, out DateTime ParsedValue)
		{
			// Parsed with the invariant culture, so "/" is always a literal slash and not the
			// machine's date separator. Dates must be zero-padded year/month/day, e.g.
			// "2024/03/05" parses and "2024/3/5" fails. Because DateTimeStyles.None is used, any
			// leading or trailing space also fails.
			string format = "yyyy/MM/dd";
			return DateTime.TryParseExact(Value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out ParsedValue);
		}
		#endregion
	}

	#endregion
}
