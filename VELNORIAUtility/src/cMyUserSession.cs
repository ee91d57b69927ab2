/*
 * Holds a set of account fields, a culture and an open-ended key/value store, and is marked
 * serializable so the whole object can be persisted. Values go in through PutValue and come out
 * through GetValue or its typed wrappers. Each wrapper returns the caller's default when the key
 * is absent.
 */
using System;
using System.Globalization;
using System.Collections;

namespace VELNORIA.Utility
{
	/// <summary>
	/// Serialization includes mapData, so every value stored through PutValue must itself be
	/// serializable.
	/// </summary>
	[Serializable] 
	public class cMyUserSession
	{
		private int accountID;
		private string account;
		private string realName;
		private string nickName; 
		private int accounttype;
		private int accountrank;
		private int accountcity;
		private CultureInfo culture;

		/// <summary>
		/// The table is created on the first PutValue, so until then every lookup returns null.
		/// </summary>
		private Hashtable mapData = null;

		public cMyUserSession()
		{
			// Culture defaults to the culture of the thread that constructs the object.
			culture = CultureInfo.CurrentCulture;
		}

		public cMyUserSession(int accountID,string account, string realName)
		{
			this.accountID = accountID;
			this.account = account;
			this.realName = realName;
			culture = CultureInfo.CurrentCulture;
		}

		public cMyUserSession(int accountID,string account, string realName,int accounttype)
		{
			this.accountID = accountID;
			this.account = account;
			this.realName = realName;
			this.accounttype = accounttype;
			culture = CultureInfo.CurrentCulture;
		}

		public int AccountID 
		{
			get{ return this.accountID; }
			set{ this.accountID = value ;}
		} 	

		public string Account 
		{
			get{ return this.account; }
			set{ this.account = value ;}
		} 	

		public int AccountCity 
		{
			get{ return this.accountcity; }
			set{ this.accountcity = value ;}
		} 	

		public string RealName 
		{
			get{ return this.realName; }
			set{ this.realName = value ;}
		} 	

		public string NickName 
		{
			get{ return this.nickName; }
			set{ this.nickName = value ;}
		} 	

		public int AccountType 
		{
			get{ return this.accounttype; }
			set{ this.accounttype = value ;}
		} 	

		public int AccountRank 
		{
			get{ return this.accountrank; }
			set{ this.accountrank = value ;}
		} 	

		public object GetValue(string key){
			if(mapData==null) return null;
			// A stored null and an absent key both return null. A null key makes ContainsKey
			// throw.
			if(!mapData.ContainsKey(key))  return null;
			return mapData[key];
		}

		public string GetStringValue(string key,string defaultValue){
			object objstr = GetValue(key);
			if(objstr==null) return defaultValue;

			return objstr.ToString();
		}
		
		public int GetIntValue(string key,int defaultValue){
			object objstr = GetValue(key);
			if(objstr==null) return defaultValue;
			try{
				// The value is parsed from its text, so a stored "3.5" or a non-numeric string
				// returns defaultValue.
				return int.Parse(objstr.ToString());
			}catch{
				return defaultValue;
			}
		}
		
		public bool GetBoolValue(string key,bool defaultValue){
			object objstr = GetValue(key);
			if(objstr==null) return defaultValue;

			// There is no catch here, so a stored value whose text is not "true" or "false" makes
			// bool.Parse throw.
			return bool.Parse(objstr.ToString());
		}
		
		public void PutValue(string key,object valueObj){
			// A repeated key overwrites its earlier value.
			if(mapData==null) mapData = new Hashtable(5);
			mapData[key] = valueObj;
		}

		public CultureInfo Culture 
		{
			get{ return this.culture; }
			set{ this.culture = value ;}
		} 	

	}
}
