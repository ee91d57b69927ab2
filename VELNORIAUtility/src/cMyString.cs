/*
 * Static string helpers: conversions from object to string, int, bool, decimal, float and DateTime
 * that return a default instead of throwing; padding and truncation; SQL text that doubles single
 * quotes and joins where-clauses; and HTML formatting. The class cannot be instantiated and holds
 * no state, so each call stands alone. Forepart truncates text and then passes it to HTMLFormat or
 * HtmlEncode. Both of those read HttpContext.Current and so need a live request. FormatTag and
 * AttributeEncode use HttpUtility and work without one.
 */
using System;
using System.Web;

namespace VELNORIA.Utility 
{
	public sealed class cMyString
	{
		private cMyString()
		{
		}

		/// <summary>
		/// Appends c once per pass, so a count of zero or less gives an empty string, and ('-', 3)
		/// gives "---".
		/// </summary>
		public static string RepeatChar(char c, int count)
		{
			string msg="";
			for(int i=0;i<count;i++)
				msg += c;
			return msg;
		}

		/// <summary>
		/// Same loop with a string unit, so ("ab", 2) gives "abab", and an empty c gives an empty
		/// result for any count.
		/// </summary>
		public static string RepeatChar(string c, int count)
		{
			string msg="";
			for(int i=0;i<count;i++)
				msg += c;
			return msg;
		}

		/// <summary>
		/// 用strTemp的左或右迭加(最右边为基础右对齐,最左边为基础左对齐)指定个fillChar构成字符串直到长度达到n个字符
		/// </summary>
		/// <param name="iLen">fillChar构成字符串长度</param>
		/// <param name="strTemp">基础串</param>
		/// <param name="fillChar">迭加串</param>
		/// <param name="bAtBefore">true:表示向前迭加fillChar,false:表示向后迭加fillChar</param>
		/// <returns>返回一个构成字符串</returns>
		public static string FillStr(int iLen, string strTemp, char fillChar, bool bAtBefore)
		{
			int i, iCols;
			string str = "";
			iCols = strTemp.Length;
			// A base string already at or beyond iLen comes back unchanged and is never cut.
			// Otherwise the gap is filled: iLen 5, "42", '0', bAtBefore true gives "00042", and
			// false gives "42000".
			if(iCols >= iLen) return strTemp;
			iCols = iLen - iCols;
			for(i=0;i<iCols;i++){
				str +=fillChar;
			}
			if(bAtBefore) return str + strTemp;
			else return strTemp + str;
		}

		/// <summary>
		/// 将null转换成string
		/// </summary>
		/// <param name="canNullStr">可能为null的字符串</param>
		/// <param name="defaultStr">如果为null返回的字符串</param>
		/// <returns>string</returns>
		public static string NotNullStr(object canNullStr,string defaultStr)
		{
			// A null value falls back to defaultStr, and a null defaultStr falls back to an empty
			// string, so a null input never yields null.
			if (canNullStr==null) 
				if(defaultStr==null) return "";
				else return defaultStr;
				else return System.Convert.ToString(canNullStr);
		}


		/// <summary>
		/// 将null转换成string
		/// </summary>
		/// <param name="canNullStr">可能为null的字符串</param>
		/// <returns>string</returns>
		public static string NotNullStr(object canNullStr){
			return NotNullStr(canNullStr,"");
		}
		/// <summary>
		/// 将object对象类型转换成整型：方法如下
		/// 1、如果objInt为null则返回defaultValue
		/// 2、返回由object类型转换过的整型
		/// 3、如果发生转换错误则返回defaultValue
		/// </summary>
		/// <param name="objInt">object类型的需要转换成整型的值</param>
		/// <param name="defaultValue">指定转换返回的默认整型值</param>
		/// <returns></returns>
		public static int ToInt(object objInt,int defaultValue){
			// Convert.ToInt32 rounds numeric values with ties to even, so a double 2.5 gives 2.
			// The string "2.5" fails to parse and yields defaultValue, as do values out of int
			// range.
			if (objInt==null) return defaultValue;
			try{
				return Convert.ToInt32(objInt);
			}
			catch{
				return defaultValue;
			}
		}
		
		/// <summary>
		/// 将object对象类型转换成整型：方法如下
		/// 1、如果objInt为null则返回0
		/// 2、返回由object类型转换过的整型
		/// 3、如果发生转换错误则返回0
		/// </summary>
		/// <param name="objInt"></param>
		/// <returns></returns>
		public static int ToInt(object objInt){
			return ToInt(objInt,0);
		}
		/// <summary>
		/// 将字符串转换成时间对像
		/// </summary>
		/// <param name="objString"></param>
		/// <param name="defaults"></param>
		/// <returns></returns>
		public static DateTime ToDateTime(string objString,DateTime defaults){
			try{
				// DateTime.Parse reads the text with the current culture. A null or unparseable
				// string throws, is caught, and returns defaults.
				return DateTime.Parse(objString);
			}
			catch{
				return defaults;
			}
		}
		/// <summary>
		/// 判断是否是时间格式
		/// </summary>
		/// <param name="objString"></param>
		/// <returns></returns>
		public static bool IsDateTime(string objString){
			try{
				// The parsed value is discarded and only whether Parse threw matters, so the check
				// follows the same culture rules as ToDateTime.
				DateTime.Parse(objString);
				return true;
			}
			catch{
				return false;
			}
		}
		/// <summary>
		///  将object对象类型转换成Boolean：方法如下
		///  1、如果objBool为null则返回defaultValue
		///  2、返回由object类型转换过的Boolean
		///  3、如果发生转换错误则返回defaultValue
		/// </summary>
		/// <param name="objBool">object类型的需要转换成Boolean的值</param>
		/// <param name="defaultValue">指定转换返回的默认Boolean值</param>
		/// <returns></returns>
		public static bool ToBoolean(object objBool,bool defaultValue){
			if (objBool==null) return defaultValue;
			try{
				// Convert.ToBoolean accepts "true"/"false" in any case and numbers, where zero is
				// false and any other value is true. The string "1" throws and so returns
				// defaultValue.
				return Convert.ToBoolean(objBool);
			}
			catch{
				return defaultValue;
			}
		}
		/// <summary>
		/// 将object对象类型转换成Boolean：方法如下
		/// 1、如果objBool为null则返回fale
		/// 2、返回由object类型转换过的Boolean
		/// 3、如果发生转换错误则返回false
		/// </summary>
		/// <param name="objBool">object类型的需要转换成Boolean的值</param>
		/// <returns>返回false</returns>
		public static bool ToBoolean(object objBool){
			return ToBoolean(objBool,false);
		}
		/// <summary>
		/// 将object对象类型转换成decimal：方法如下
		/// 1、如果objdecimal为null则返回defaultValue
		/// 2、返回由object类型转换过的decimal
		/// 3、如果发生转换错误则返回defaultValue
		/// </summary>
		/// <param name="objdecimal">object类型的需要转换成decimal的值</param>
		/// <param name="defaultValue">指定转换返回的默认decimal值</param>
		/// <returns></returns>
		public static decimal ToDecimal(object objdecimal,decimal defaultValue){
			if (objdecimal==null) return defaultValue;
			try{
				// Null is checked first. Any input Convert.ToDecimal rejects, including
				// non-numeric text and values out of decimal range, is caught and yields
				// defaultValue.
				return Convert.ToDecimal(objdecimal);
			}
			catch{
				return defaultValue;
			}
		}
		/// <summary>
		/// 将object对象类型转换成decimal：方法如下
		/// 1、如果objdecimal为null则返回decimal（0）
		/// 2、返回由object类型转换过的decimal
		/// 3、如果发生转换错误则返回decimal（0）
		/// </summary>
		/// <param name="objdecimal">object类型的需要转换成decimal的值</param>
		/// <returns>返回decimal（0）</returns>
		public static decimal ToDecimal(object objdecimal){
			return ToDecimal(objdecimal,Convert.ToDecimal(0));
		}
		/// <summary>
		/// 将object对象类型转换成float：方法如下
		/// 1、如果objFloat为null则返回defaultValue
		/// 2、返回由object类型转换过的float
		/// 3、如果发生转换错误则返回defaultValue
		/// </summary>
		/// <param name="objFloat">object类型的需要转换成float的值</param>
		/// <param name="defaultValue">指定转换返回的默认float值</param>
		/// <returns></returns>
		public static float ToFloat(object objFloat,float defaultValue){
			if (objFloat==null)  return defaultValue;
			try{
				return Convert.ToSingle(objFloat);
			}
			catch{
				return defaultValue;
			}
		}
		/// <summary>
		/// 将object对象类型转换成float：方法如下
		/// 1、如果objFloat为null则返回0f
		/// 2、返回由object类型转换过的float
		/// 3、如果发生转换错误则返回0f
		/// </summary>
		/// <param name="objFloat">object类型的需要转换成float的值</param>
		/// <returns></returns>
		public static float ToFloat(object objFloat){
			return ToFloat(objFloat,0f);
		}
		/// <summary>
		/// 增加一个查询条件到主查询条件变量中,因为是引用所以直接改变基准查询条件
		/// </summary>
		/// <param name="whereSQL">基准查询条件</param>
		/// <param name="addSQL">增加查询条件</param>
		/// <param name="opSQL">连接符</param>
		public static string AddToWhereSQL(ref string whereSQL,string addSQL,string opSQL){
			// A blank whereSQL (empty or only whitespace) is replaced; otherwise the new condition
			// is joined with opSQL. Starting from "" and adding "a=1", then "b=2" with "AND",
			// gives " (a=1) " and then " (a=1)  AND (b=2) ". The caller's variable is updated
			// through ref and the same text is also returned. whereSQL must not be null, since
			// Trim is called on it.
			if(whereSQL.Trim()==""){
				whereSQL = " (" + addSQL + ") ";
			}else{
				whereSQL = whereSQL + " " + opSQL + " (" + addSQL + ") ";
			}
			return whereSQL;
		}

		/// <summary>
		/// 增加一个新的字符到一个字符中，比如增加一个新的sql 语句到sql 对象中去
		/// </summary>
		/// <param name="refStr">源字符，如果要</param>
		/// <param name="addStr"></param>
		/// <returns></returns>
		public static string MyFillRefStr(ref string refStr,string addStr){
			// A whitespace-only refStr is replaced by addStr rather than kept in front of it.
			// Nothing is inserted between the two parts.
			if(refStr.Trim()==""){
				refStr = addStr;
			}else{
				refStr = refStr + addStr;
			}
			return refStr;
		}
		
		public static string FormatCurrency(object amt,bool thousandSep,int precision)
		{
			if (amt==null) return "0";

			try
			{
				// The text of amt is parsed as a decimal and formatted in the current culture. "N"
				// adds group separators and "F" does not, each with precision decimal places, so
				// 1234.5 at precision 2 gives "1,234.50" or "1234.50" under an English culture.
				// Anything that fails to parse returns "0".
				return decimal.Parse(amt.ToString()).ToString((thousandSep ? "N" : "F") + precision);
			}
			catch
			{
				return "0";
			}
		}
		public static string FormatCurrency(object amt)
		{
			return FormatCurrency(amt,true,2);
		}

		public static string FormatCurrency(object amt,bool thousandSep)
		{
			return FormatCurrency(amt,thousandSep,2);
		}

		public static string ToDBStr(string str)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL string literal,
			// e.g. O'Neil becomes O''Neil. The caller supplies the surrounding quotes.
			return str.Replace("'","''");
		}
		
		public static string ToDBStr(object str,string defaultStr)
		{
			// A null or DBNull value takes defaultStr, escaped the same way. A null defaultStr
			// gives the bare word null, so the caller can emit SQL NULL.
			if(str==null || str is DBNull){
				if(defaultStr == null)
					return "null";
				else
					return cMyString.ToDBStr(defaultStr);
			}

			return cMyString.ToDBStr(str.ToString());
		}

		public static string ToDBStr(object str){
			return cMyString.ToDBStr(str,"");
		}


		public static string QuotedToDBStr(string str)
		{
			// Escapes quotes as ToDBStr does and adds the surrounding quotes, so O'Neil becomes
			// 'O''Neil'.
			return "'" + str.Replace("'","''") + "'";
		}

		public static string QuotedToDBStr(object str,string defaultStr)
		{
			// With a null default the result is unquoted null, the SQL NULL keyword. Any other
			// default is escaped and quoted.
			if(str==null || str is DBNull){
				if(defaultStr == null)
					return "null";
				else
					return cMyString.QuotedToDBStr(defaultStr);
			}

			return cMyString.QuotedToDBStr(str.ToString());
		}

		public static string QuotedToDBStr(object str){
			return cMyString.QuotedToDBStr(str,"");
		}

		public static string BoolToDBStr(bool flag){
			if(flag) return "1" ;
			return "0";
		}

		public static string BoolToDBStr(object objFlag){
			bool flag = false;
			try{
				// bool.Parse accepts only "true" or "false" in any case, so "1", any other text
				// and a null objFlag (whose ToString throws) all end as "0".
				flag = bool.Parse(objFlag.ToString());
			}catch{
				flag = false;
			}
			return cMyString.BoolToDBStr(flag);
		}

		/// <summary>
		/// 将TAG转换成页面格式，源文先做HTML编码，主要实现规则有(扩展标签语言)：
		/// 	1：换行符转成HTML格式
		/// 	2：空格转成HTML格式
		/// 	3：*n1 ---》换行符<br>
		///		4: *a1??*a2??*a3 ---》链接格式：<a href="??">??? </a>
		/// 	5: *black ?? *blackend 之间的数组执行变黑操作  <b></b>
		/// 	6: *italic ?? *italicend 之间的数组执行斜体操作<i></i>
		/// 	7: *underline ?? *underlineend 之间的数组执行下划线操作<u></u>
		/// 	8: *color ?? *colortext ?? *colorend颜色格式：<font color=""></font>，支持\n
		/// </summary>
		/// <param name="sourceString">源格式数据</param>
		/// <returns>返回转好的格式数据</returns>
		public static string FormatTag(string sourceString)
		{
			// Entry order matters because the replacements run one after another. "\r\n" precedes
			// "\n" and "\r" so a Windows line break becomes one <br>. Each "*...end" marker
			// precedes its shorter prefix, since replacing "*black" first would leave "<b>end"
			// behind. Spaces are replaced before the tag expansions, so the spaces inside the
			// inserted "<a href='" and "<font color='" survive.
			string[,] mapTag = {{"\r\n","<br>"}, {"\n","<br>"},{"\r","<br>"},{" ","&nbsp;"},  //常规格式信息
								   //扩展格式信息
								   {"*n1","<br>"},{"*a1","<a href='"},{"*a2","'>"},{"*a3","</a>"}, //链接
								   {"*blackend","</b>"},{"*black","<b>"},
								   {"*italicend","</i>"},{"*italic","<i>"},
								   {"*underlineend","</u>"},{"*underline","<u>"}, 
								   {"*colorend","</font>"},{"*colortext","'>"},{"*color","<font color='"}};

			//处理
			sourceString = HttpUtility.HtmlEncode(sourceString);
			// Encoding has already run, so markup inserted here stays live while markup typed in
			// the source shows as text. "*a1url*a2text*a3" becomes <a href='url'>text</a>, and
			// "*colorred*colortexthi*colorend" becomes <font color='red'>hi</font>.
			for (int i=0;i<mapTag.GetLength(0);i++){
				sourceString = sourceString.Replace(mapTag[i,0],mapTag[i,1]);
			}

			return sourceString;
		}
		/// <summary>
		/// 将原来任意格式的字符串格式化为HTML格式
		/// </summary>
		/// <param name="body"></param>
		/// <returns></returns>
        public static string HTMLFormat(string body)
		{
			// HttpContext.Current is null outside a request, so this method and its callers need a
			// live request.
			body = HttpContext.Current.Server.HtmlEncode(body);
			// Only pairs of spaces are replaced, each keeping one ordinary space, so four spaces
			// become " &nbsp; &nbsp;" and a single space stays as it is.
			body = body.Replace("  "," &nbsp;");
			body = body.Replace("\r\n","<br>");
			body = body.Replace("\r","<br>");
			body = body.Replace("\n","<br>");
			return body;
		}
		/// <summary>
		/// 表现字符串的字符格式
		/// 1、转换HTML格式
		/// 2、回车--》<br>
		/// 3、空格--》&nbsp;
		/// </summary>
		/// <param name="body"></param>
		/// <returns></returns>
		public static string MyHTMLFormat(string body)
		{
			// Applies the same replacements as HTMLFormat without HTML encoding, so any markup in
			// body passes through unchanged.
			body = body.Replace("  "," &nbsp;");
			body = body.Replace("\r\n","<br>");
			body = body.Replace("\r","<br>");
			body = body.Replace("\n","<br>");
			return body;
		}
		/// <summary>
		/// 将src按长度len截断，如果超过长度的地方加入addstr
		/// </summary>
		/// <param name="src"></param>
		/// <param name="len"></param>
		/// <param name="addstr"></param>
		/// <returns></returns>
		public static string CutString(string src,int len,string addstr)
		{
			// The result keeps exactly len characters including addstr: "abcdefghij" with len 6
			// and ".." gives "abcd..". len must be at least addstr.Length, or Substring gets a
			// negative length.
			if(src.Length > len)
				return src.Substring(0,len-addstr.Length) + addstr;
			else
				return src;
		}

		public static string HtmlEncode(string body)
		{
			// Needs a live request, like HTMLFormat, but leaves line breaks and spaces as they
			// are.
			body = System.Web.HttpContext.Current.Server.HtmlEncode(body);
			return body;
		}

		private static string AttributeEncode(string value)
		{
			// Apostrophes become &#39; because Forepart puts this value inside a title attribute
			// delimited by single quotes.
			return HttpUtility.HtmlEncode(value).Replace("'","&#39;");
		}
		/// <summary>
		/// 返回字符的前N部分，并在后面加上省略号“..”html格式
		/// </summary>
		/// <param name="str"></param>
		/// <param name="limitlen"></param>
		/// <returns></returns>
		public static string Forepart(object str,int limitlen,bool showtitle)
		{
			// Truncation keeps limitlen-1 characters and appends two dots, so "abcdefgh" with
			// limitlen 5 shows "abcd..". With showtitle, the result is wrapped in a span whose
			// title carries the full text. A limitlen of zero or less disables truncation, and a
			// null str throws on ToString.
			if(str.ToString().Length > limitlen && limitlen>0)
				if(showtitle)
					return "<span title='"+ AttributeEncode(str.ToString()) + "'>"+ HTMLFormat(str.ToString().Substring(0,limitlen-1)) + "..</span>";
				else
					return HTMLFormat(str.ToString().Substring(0,limitlen-1))+"..";
   			return HTMLFormat(str.ToString());
		}
		/// <summary>
		/// 返回字符的前N部分，并在后面加上省略号“..”html格式
		/// </summary>
		/// <param name="str"></param>
		/// <param name="limitlen"></param>
		/// <returns></returns>
		public static string Forepart(string str,int limitlen,bool showtitle)
		{
			// Same rules for a string argument. Formatting runs after the cut, so the cut never
			// lands inside an entity or <br>.
			if(str.Length > limitlen && limitlen>0)
				if(showtitle)
					return "<span title='"+ AttributeEncode(str) + "'>"+ HTMLFormat(str.Substring(0,limitlen-1)) + "..</span>";
				else
					return HTMLFormat(str.Substring(0,limitlen-1))+"..";
			return HTMLFormat(str);
		}
		public static string Forepart(object str,int limitlen,bool showtitle,bool nobr)
		{
			// nobr selects HtmlEncode in place of HTMLFormat, so line breaks and runs of spaces
			// are not converted. Truncation and the title span work as in the three-argument
			// overload.
			if(nobr)
			{
				if(str.ToString().Length > limitlen && limitlen>0)
					if(showtitle)
						return "<span title='"+ AttributeEncode(str.ToString()) + "'>"+ HtmlEncode(str.ToString().Substring(0,limitlen-1)) + "..</span>";
					else
						return HtmlEncode(str.ToString().Substring(0,limitlen-1))+"..";
				return HtmlEncode(str.ToString());
			}
			else
			{
				if(str.ToString().Length > limitlen && limitlen>0)
					if(showtitle)
						return "<span title='"+ AttributeEncode(str.ToString()) + "'>"+ HTMLFormat(str.ToString().Substring(0,limitlen-1)) + "..</span>";
					else
						return HTMLFormat(str.ToString().Substring(0,limitlen-1))+"..";
				return HTMLFormat(str.ToString());
			}
			
		}
		/// <summary>
		/// 返回字符的前N部分，并在后面加上省略号“..”html格式
		/// </summary>
		/// <param name="str"></param>
		/// <param name="limitlen"></param>
		/// <returns></returns>
		public static string Forepart(string str,int limitlen,bool showtitle,bool nobr)
		{
			// Same as the object overload above, with str already a string.
			if(nobr)
			{
				if(str.Length > limitlen && limitlen>0)
					if(showtitle)
						return "<span title='"+ AttributeEncode(str) + "'>"+ HtmlEncode(str.Substring(0,limitlen-1)) + "..</span>";
					else
						return HtmlEncode(str.Substring(0,limitlen-1))+"..";
				return HtmlEncode(str);
			}
			else
			{
				if(str.Length > limitlen && limitlen>0)
					if(showtitle)
						return "<span title='"+ AttributeEncode(str) + "'>"+ HTMLFormat(str.Substring(0,limitlen-1)) + "..</span>";
					else
						return HTMLFormat(str.Substring(0,limitlen-1))+"..";
				return HTMLFormat(str);
			}
			
		}
	}
}
