/*
 * Holds one operation's outcome: an error flag that starts false, a message, an error code, a
 * returned object and an extra key/value table.
 */
using System;
using System.Collections;

namespace VELNORIA.Utility
{
	/// <summary>
	/// 操作结果
	/// </summary>
	public class cMyResult
	{
		private bool hasError = false;
		private string message;
		private string errorCode;
		private object returnObject;
		private Hashtable mapData = null;

		public cMyResult()
		{
		}

		public cMyResult(string message)
		{
			this.message = message;
		}

		public bool HasError
		{
			get{ return this.hasError; }
			set{ this.hasError = value; }
		}

		public string Message
		{
			get{ return this.message; }
			set{ this.message = value; }
		}

		public string ErrorCode
		{
			get{ return this.errorCode; }
			set{ this.errorCode = value; }
		}

		public object ReturnObject
		{
			get{ return this.returnObject; }
			set{ this.returnObject = value; }
		}

		public void PutValue(string key,object valueObj)
		{
			// The table is created on the first PutValue; putting an existing key replaces its
			// value.
			if(mapData==null) mapData = new Hashtable(5);
			mapData[key] = valueObj;
		}
	}
}
