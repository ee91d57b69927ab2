/*
 * Provides book data access for the drift-book system on top of cMyDataOptBase. Each method builds
 * a SQL string or a stored-procedure parameter set and hands it to the inherited ExecuteDataset,
 * ExecuteNonQuery, ExecuteScalar or NewTableRow. Read methods return the DataSet straight from the
 * base call, while most write methods wrap the outcome in a cMyResult whose HasError and Message
 * report success or the caught exception. The class holds no fields of its own, so calls are
 * independent, except that a DataRow from NewBookRow has the column shape RegBook and UpdateBook
 * read by name. GetBookNo is the one real computation, turning two counters from a stored
 * procedure into a seven-character book number.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	///   从cMyDataOptBase派生出图书数据库访问类
	/// </summary>
	/// 
	public class Book : cMyDataOptBase
	{
		public Book()
		{
		}

		/// <summary>
		///   执行查询,返回int
		/// </summary>
		/// <param name="strSQL">要执行的SQL</param>
		/// <returns>int</returns>
		public int MyExecuteScalar(string strSQL)
		{
			return ExecuteScalar(strSQL, -1);
		}

		/// <summary>
		///   执行查询需要返回dataset的SQL
		/// </summary>
		/// <param name="strSQL">要执行的SQL语句</param>
		/// <returns>DataSet</returns>
		public DataSet MyExecuteDataset(string strSQL)
		{
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		///   执行不返回结果的SQL语句,返回cMyResult
		/// </summary>
		/// <param name="strSQL">要执行的SQL语句</param>
		/// <returns>cMyResult</returns>
		public cMyResult MyExecuteNonQuery(string strSQL)
		{
			// Any exception from the statement is caught, so callers must check HasError. Message
			// then holds ex.ToString(), the full exception text with stack trace, rather than the
			// ex.Message that UpdateBookImage reports.
			cMyResult myResult = new cMyResult();
			try
			{
				ExecuteNonQuery(strSQL);
				myResult.HasError = false;
				return myResult;
			}
			catch (Exception ex)
			{
				myResult.HasError = true;
				myResult.Message = ex.ToString();
				return myResult;
			}
		}
		/// <summary>
		///   首页->缺省图书:漂流->图书详细信息
		/// </summary>
		public DataSet GetNavInfo(int bid)
		{
			string strSQL = "";
			//当前持有人，拥有人
			strSQL = " select b.*,ra.myflag as c_name,ra.r_type as c_rtype, rb.myflag as b_name,rb.r_type as b_rtype";
			// The book row is joined to reg_info twice. Alias ra matches c_account and supplies
			// c_name and c_rtype, and alias rb matches b_account and supplies b_name and b_rtype.
			// These are inner joins, so a book with either account missing from reg_info returns
			// no rows.
			strSQL += " from book_info b,reg_info ra,reg_info rb";
			strSQL += " where c_account=ra.regid and b_account=rb.regid and b.bid=" + bid;

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		///   请求新漂流码
		/// </summary>
		/// <return>
		///   请求到的漂流码
		/// </return>
		public string GetBookNo()
		{
			// Both parameters are output-only. The code below uses @first3num for the three-digit
			// prefix and @last4num, expected in 1..10000, as an index for the four-digit suffix.
			SqlParameter[] spParameters = new SqlParameter[2];
			spParameters[0] = new SqlParameter("@first3num", SqlDbType.Int);
			spParameters[0].Direction = ParameterDirection.Output;
			spParameters[1] = new SqlParameter("@last4num", SqlDbType.Int);
			spParameters[1].Direction = ParameterDirection.Output;

			ExecuteNonQuery("sp_tnamevalue_getbooknumber", spParameters);
			//取得漂流号
			int I3 = cMyString.ToInt(spParameters[0].Value, 0);
			// If I4 converts to 0, the range check below returns an empty string.
			int I4 = cMyString.ToInt(spParameters[1].Value, 0);

			string s4 = "";
			string bookNo;
			// arrtmp is filled with all 100 two-digit strings "00" to "99" exactly once, ordered
			// by digit sum rather than numerically; entries are only read by index.
			System.Collections.ArrayList arrtmp = new System.Collections.ArrayList();
			int i;
			int j;
			
			//形式：前三位按000-999增长，后四位按两位数的规则增长
			arrtmp.Clear();

			// The first 55 entries cover digit sums j from 0 to 9: the first digit counts down
			// from j while the second counts up, giving "00", then "10","01", then "20","11","02",
			// up to "09". So arrtmp[0]="00", arrtmp[1]="10" and arrtmp[2]="01".
			for (j = 0; j <= 9; j++)
			{
				i = j;
				int p = 0;
				while (i >= 0)
				{
					arrtmp.Add(i.ToString() + p.ToString());
					i--;
					p++;
				}
			}
			// The last 45 entries cover digit sums 10 to 18: for each q the first digit runs down
			// from 9 and the second up from q, giving "91".."19", then "92".."29", ending with
			// "99" at arrtmp[99].
			int q = 1;
			j = 9;
			while (q <= 9)
			{
				i = q;
				j = 9;
				while (i <= 9)
				{
					arrtmp.Add(j.ToString() + i.ToString());
					i++;
					j--;
				}
				q++;
			}
			// Only I4 from 1 to 10000 produces a number. Any other value returns an empty string
			// before the prefix is built, so callers must treat "" as failure.
			if (System.Convert.ToInt16(I4) <= 0 || System.Convert.ToInt16(I4) > 10000) 
				return "";
			// The 10000 suffixes are every ordered pair of arrtmp indices (a,b), walked along
			// diagonals of a+b. Pairs with a+b from 0 to 99 number 1+2+...+100 = 5050, so I4 up to
			// 5050 falls in this branch.
			if (System.Convert.ToInt16(I4) <= 5050)
			{
				j = 0;
				int m = 0;
				// m counts pairs in walk order. On diagonal j, i runs down from j while n runs up,
				// so I4=1 gives arrtmp[0]+arrtmp[0]="0000", I4=2 gives arrtmp[1]+arrtmp[0]="1000"
				// and I4=3 gives arrtmp[0]+arrtmp[1]="0010".
				for (j = 0; j <= 99; j++)
				{
					i = j;
					int n = 0;
					while (i >= 0)
					{
						m += 1;
						if (m == System.Convert.ToInt16(I4))
						{
							s4 = arrtmp[i].ToString() + arrtmp[n].ToString();
							// Setting i to -100 and j to 100 ends both loops after the match,
							// since i-- leaves i below 0 and j++ takes j past 99.
							i = -100;
							j = 100;
						}
						i--;
						n++;
					}

				}
			}
			else
			{
				// The remaining 4950 pairs have a+b from 100 to 198. Counting resumes at 5050, so
				// the two branches together cover I4 from 1 to 10000 with no gaps or repeats.
				q = 1;
				int m = 5050;
				// For each q, i runs up from q while j runs down from 99. So I4=5051 gives
				// arrtmp[99]+arrtmp[1]="9910", and I4=10000 gives arrtmp[99]+arrtmp[99]="9999".
				for (q = 1; q <= 99; q++)
				{
					i = q;
					j = 99;
					while (i <= 99)
					{
						m += 1;
						if (m == System.Convert.ToInt16(I4))
						{
							s4 = arrtmp[j].ToString() + arrtmp[i].ToString();
							// Setting i and q to 100 exits both loops after the match.
							i = 100;
							q = 100;
						}
						i++;
						j--;
					}

				}
			}

			// The prefix comes from I3 folded into a four-digit number. Values above 9999 keep
			// their remainder mod 10000, values below 1000 get 1000 added, and Substring(1,3) then
			// drops the leading digit. For example, I3=5 becomes 1005 and yields "005", I3=1234
			// yields "234", and I3=12345 becomes 2345 and yields "345".
			int k = System.Convert.ToInt16(I3);
			if (k > 9999)
				k = k%10000;
			if (k < 1000)
				k += 1000;
			//i3有效代码从1000开始，并且为四位
			bookNo = k.ToString().Substring(1, 3) + s4;
			// The result is the three-digit prefix followed by the four-digit suffix; I3=5 with
			// I4=2 gives "0051000".
			return bookNo;
		}

		/// <summary>
		///  获取一空的图书数据行
		/// </summary>
		/// <returns>DataRow</returns>
		public DataRow NewBookRow()
		{
			// The row comes from the base NewTableRow for Book_info. RegBook and UpdateBook read
			// columns by name from a row of this shape.
			return NewTableRow("Book_info");
		}

		/// <summary>
		/// 注册图书
		/// </summary>
		/// <returns></returns> 
		public cMyResult RegBook(DataRow drBook)
		{
			//准备参数
			SqlParameter[] spParameters = new SqlParameter[13];
			// Eleven columns of drBook are passed as input parameters. A column missing from the
			// row makes the DataRow indexer throw before the procedure runs.
			spParameters[0] = new SqlParameter("@Title", drBook["Title"]);
			spParameters[1] = new SqlParameter("@ISBN", drBook["ISBN"]);
			spParameters[2] = new SqlParameter("@CNO", drBook["CNO"]);
			spParameters[3] = new SqlParameter("@C_Account", drBook["C_Account"]);
			spParameters[4] = new SqlParameter("@C_rule", drBook["C_rule"]);
			spParameters[5] = new SqlParameter("@SubTitle", drBook["SubTitle"]);
			spParameters[6] = new SqlParameter("@Author", drBook["Author"]);
			spParameters[7] = new SqlParameter("@Translater", drBook["Translater"]);
			spParameters[8] = new SqlParameter("@Publish", drBook["Publish"]);
			spParameters[9] = new SqlParameter("@Book_Des", drBook["Book_Des"]);
			spParameters[10] = new SqlParameter("@Category", drBook["Category"]);

			// @BID is filled by the procedure with the new book id and is copied into the result
			// only on success.
			spParameters[11] = new SqlParameter("@BID", -1);
			spParameters[11].Direction = ParameterDirection.Output;
			// The procedure's return code drives the switch below. 0 means registered, -1 means
			// the drift number already exists, and anything else is reported as an unknown error
			// with ErrorCode Common.Unknow.Error.
			spParameters[12] = new SqlParameter("RETURN_VALUE", SqlDbType.Int);
			spParameters[12].Direction = ParameterDirection.ReturnValue;

			// This call is not inside a try/catch, so a database exception here reaches the caller
			// instead of a cMyResult.
			ExecuteNonQuery("procBookReg", spParameters);
			//处理返回值
			int i = Int16.Parse((spParameters[12].Value).ToString());

			cMyResult myResult = new cMyResult();
			switch (i)
			{
				case 0:
					myResult.HasError = false;
					myResult.Message = "图书注册成功";
					// Callers read the new id from the result under the key BID.
					myResult.PutValue("BID", spParameters[11].Value);
					break;
				case -1:
					myResult.HasError = true;
					myResult.Message = "存在相同的漂流号码";
					break;
				default:
					myResult.HasError = true;
					myResult.ErrorCode = "Common.Unknow.Error";
					myResult.Message = "未知错误";
					break;
			}
			return myResult;
		}
		//更新图书

		/// <summary>
		///   修改图书信息
		/// </summary>
		public cMyResult UpdateBook(DataRow drBook)
		{
			// Every text column goes through QuotedToDBStr, while BID is appended as its raw
			// string value, so drBook["BID"] must hold a number.
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
				strSQL.Append("update Book_Info set ");
				strSQL.Append(" Title=" + QuotedToDBStr(drBook["Title"]));
				strSQL.Append(",SubTitle=" + QuotedToDBStr(drBook["SubTitle"]));
				strSQL.Append(",ISBN=" + QuotedToDBStr(drBook["ISBN"]));
				strSQL.Append(",Author=" + QuotedToDBStr(drBook["Author"]));
				strSQL.Append(",Translater=" + QuotedToDBStr(drBook["Translater"]));
				strSQL.Append(",Publish=" + QuotedToDBStr(drBook["Publish"]));
				strSQL.Append(",Category=" + QuotedToDBStr(drBook["Category"]));
			
				strSQL.Append(",Book_Des=" + QuotedToDBStr(drBook["Book_Des"]));
				strSQL.Append(" where BID=" + (drBook["BID"]).ToString());

			cMyResult myResult = new cMyResult();
			// A failure is reported only through HasError and a fixed message, with the exception
			// details dropped. Success is reported whether or not any row matched BID.
			try
			{
				int count = ExecuteNonQuery(strSQL.ToString());
				myResult.HasError = false;
				myResult.Message = "修改图书信息成功";
			}
			catch
			{
				myResult.HasError = true;
				myResult.Message = "修改图书信息失败";
			}
			return myResult;
		}

		public cMyResult UpdateBookExtend(int BID)
		{
			cMyResult myResult = new cMyResult();
			try
			{
				// Runs procUpdateBookExtend with BID as its only argument in a plain EXEC batch;
				// errors come back in Message as ex.ToString().
				ExecuteNonQuery("procUpdateBookExtend " + BID.ToString());
				myResult.HasError = false;
			}
			catch (Exception ex)
			{
				myResult.HasError = true;
				myResult.Message = ex.ToString();
			}
			return myResult;
		}
		//查询最新漂流图书
		public DataSet GetNewBookInfo(int topNum)
		{
			string strSQL = "";
			// Returns the newest topNum books by create_dt, with the current holder's
			// registration, city and province. The inner joins drop books whose holder has no
			// matching city or province row.
			strSQL = "\tselect top " + topNum.ToString() + " b.*,u.regid,u.myflag,u.r_type,u.city_id,city_name,p.province_id,p.province_name";
			strSQL += " from book_info b,reg_info u,city_info c,province_info p";
			strSQL += " where b.c_account=u.regid and u.city_id=c.city_id and c.province_id=p.province_id ";
			strSQL += " order by b.create_dt desc";
			return ExecuteDataset(strSQL);
		}

		//图书动态
		public DataSet GetNoteInfo(string filterSQL, int topNum)
		{
				
			// filterSQL is appended right after the join condition with no connector, so a
			// non-empty filter must begin with its own " and ". Results come newest LastBack
			// first.
			string strSQL = "select top " + topNum.ToString() + " Note_Info.*,Account_Info.NickName,Book_Info.Title as BookName,Book_Info.CNO from Note_Info,Account_Info,Book_Info ";
			strSQL += " where Note_Info.BID=Book_Info.BID and Note_info.N_AccountID=Account_Info.RegID";
			if (filterSQL != "")
			{
				strSQL += filterSQL;
			}
			strSQL += " order by Note_Info.LastBack desc";
			return ExecuteDataset(strSQL);
		}
		// 查询最推荐的漂流图书
		public DataSet GetGoodBookInfo(int topNum)
		{
			string strSQL = "";
			// Ranks books by their number of BType 2 notes; books with none are excluded by the
			// join.
			strSQL = " select top " + topNum + " b.* from book_info b,(select bid,count(*) as cnt from note_info where btype=2 group by bid) t";
			// str() right-aligns the count in ten characters, so the string sort orders counts
			// numerically. Style 21 renders touch_dt as yyyy-mm-dd hh:mi:ss.mmm, breaking ties by
			// the latest touch. For example, count 12 as "        12" sorts above count 3 as "
			// 3".
			strSQL += " where b.bid=t.bid order by str(t.cnt)+convert(varchar(23),touch_dt,21) desc";
			return ExecuteDataset(strSQL);
		}

		public DataSet GetTopnum(int topNum)
		{
			// Uses the same ranking as GetGoodBookInfo but by count alone, and exposes cnt as a
			// column.
			string strSQL = "select top " + topNum + " book_info.*,topinfo.cnt from book_info, ";
			strSQL += " (select BID,count(*) as cnt from note_info where BType=2 group by BID) as topinfo ";
			strSQL += " where book_info.bid=topinfo.bid order by topinfo.cnt desc";
			return ExecuteDataset(strSQL);

		}

		public DataSet GetRemark()
		{
			// The *= operator is the legacy outer join, so tags with no linked books still appear,
			// and isnull turns their missing count into 0. Most-used tags come first.
			string strSQL = "select remark_info.*,isnull(link.cnt,0) as cnt from remark_info,(select RID,count(*) cnt from Remark_Book_Rel group by RID) link where remark_info.RID*=link.RID order by link.cnt desc";
			return ExecuteDataset(strSQL);
		}
		public DataSet GetRemark(int topNum)
		{
			// Same query as the parameterless overload, limited to topNum rows.
			string strSQL = "select top " + topNum.ToString() + " remark_info.*,isnull(link.cnt,0) as cnt from remark_info,(select RID,count(*) cnt from Remark_Book_Rel group by RID) link where remark_info.RID*=link.RID order by link.cnt desc";
			return ExecuteDataset(strSQL);
		}

		//取某一本图书详细信息

		public DataSet GetBookInfo(string CNO, int BID)
		{
				
			// An empty CNO and a BID of -1 each turn off their filter; with both off, every book
			// whose two accounts are registered is returned. This is the same double join as
			// GetNavInfo, with aliases c_nickname and b_nickname.
			string strSQL = "select book_info.*,a.myflag as c_nickname,a.r_type as c_rtype,b.myflag as b_nickname,b.r_type as b_rtype from Book_Info,Reg_Info a,Reg_Info b";
			strSQL += " where c_account=a.regid and b_account=b.regid  ";
			if (CNO != "")
			{
				strSQL += " and CNO=" + QuotedToDBStr(CNO);
			}

			if (BID != -1)
			{
				strSQL += " and BID=" + BID;
			}

			return ExecuteDataset(strSQL);
		}
		//图书详细 图书漂流详细

		public DataSet GetOneBookInfo(int BID)
		{
			// The join uses B_Account, so NickName belongs to that account rather than to the
			// current holder in c_account.
			string strSQL = "select Book_Info.*,Account_Info.NickName from Book_Info,Account_Info ";
			strSQL += " where Book_Info.B_Account=Account_Info.RegID and Book_Info.BID=" + BID.ToString();
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 获取图书的扩展信息，
		/// </summary>
		public DataSet GetBookExtendInfo(string BID)
		{
			// BID arrives as a string and is compared as a quoted value; rows come back in
			// list_order.
			string strSQL = "select * from Book_Extend_Info where BID=" + QuotedToDBStr(BID) + " order by list_order";
			return ExecuteDataset(strSQL);
		}


		//根据条件查询图书动态信息

		public DataSet GetNoteList(string BID, string sorttype)
		{
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			// Only notes with Status 0 are listed.
			strSQL.Append("select Note_Info.*,Account_Info.NickName from Note_Info,Account_Info where Note_Info.N_AccountID=Account_Info.RegID and Status=0");
			strSQL.Append(" and Note_Info.BID=" + QuotedToDBStr(BID));
			// Only a sorttype of "desc", in any case and with surrounding spaces allowed, sorts
			// newest first. Null or any other value sorts PostDT ascending.
			strSQL.Append(" order by Note_Info.PostDT " + ((sorttype != null && sorttype.Trim().ToLower() == "desc") ? "desc" : "asc"));
			System.Data.DataSet ds = ExecuteDataset(strSQL.ToString());
			return ds;
		}

		//历史
		public DataSet GetHistoryList(string BID, int topNum)
		{
			// History is the book's BType 2 notes, oldest first, each with the poster's myflag and
			// r_type.
			string strSQL = "select top " + topNum.ToString() + " n.*,r.myflag,r.r_type from note_info n,reg_info r where n.n_accountid=r.regid and bid=" + QuotedToDBStr(BID);
			strSQL += " and n.btype=2 order by n.postdt";
			return ExecuteDataset(strSQL);
		}

		//当前等待拥有此图书的人
		public DataSet GetWaitingList(string BID, int topNum)
		{
			string strSQL = "select top " + topNum.ToString() +" w.*,r.myflag,r.r_type from wait_info w,reg_info r where w.c_account=r.regid and bid=" + QuotedToDBStr(BID);
			// Only waiting entries with status 0 whose registrant has status 1 are listed,
			// earliest request first.
			strSQL +=" and w.status=0 and r.status=1 order by requestdt";
			
			return ExecuteDataset(strSQL);
		}

		//修改标签

		public cMyResult UpdateLable(int BID, string[] arrlable)
		{
			string strSQL = "";
			// The whole change is one batch: all existing tag links for the book are deleted
			// first, then procRemark is executed once per tag.
			strSQL = strSQL + "delete from remark_book_rel where bid=" + BID;
			// At most the first five entries of arrlable are used, and blank entries are skipped,
			// so an empty array just clears the book's tags.
			for (int i = 0; i < (arrlable.Length < 5 ? arrlable.Length : 5); i++)
			{

				if (arrlable[i].ToString().Trim() != "")
				{
					strSQL = strSQL + " exec procRemark " + BID + "," + QuotedToDBStr(arrlable[i].ToString().Trim()) + "  ";
				}

			}
			cMyResult myResult = new cMyResult();
			try
			{
				ExecuteNonQuery(strSQL);
				myResult.HasError = false;
			}
			catch (Exception ex)
			{
				myResult.HasError = true;
				myResult.Message = ex.ToString();
			}
			return myResult;
		}

		public DataSet GetSearchBookInfoList(string filterSQL, int topNum)
		{
			// The list methods from here on share one pattern. A topNum of 0 or less omits TOP, a
			// non-empty filterSQL must be a valid SQL condition and is ANDed onto the where
			// clause, and filterSQL must not be null because it is trimmed. The order is fixed by
			// orderBySQL.
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" * from Book_Info where 1=1 ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);

			return ExecuteDataset(strSQL.ToString());
		}

		public DataSet GetMyBookList(string getfields, string tables, string filter, string orderlname, string ordersname, string ordertype, int pagenum, int pageno, int docount)
		{
			string strSQL = "";
				// String arguments are quoted with QuotedToDBStr and the three integers appended
				// as they are. All are passed positionally: fields, tables, filter, two order
				// names, order type, then pagenum, pageno and docount.
				strSQL=strSQL+"exec sp_getmylist " + QuotedToDBStr(getfields) + "," + QuotedToDBStr(tables) + "," + QuotedToDBStr(filter) + "," + QuotedToDBStr(orderlname) + "," + QuotedToDBStr(ordersname);
				strSQL=strSQL+","+QuotedToDBStr(ordertype)+"," + pagenum + "," + pageno + "," + docount;
			return ExecuteDataset(strSQL);
		}


		//换站状态的图书
		public DataSet GetSearchStationBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			// Books are joined to shelves through Book_Shelf_Rel, so only shelved books are
			// returned, once per shelf they sit on. GetSearchGroupBookList and GetSearchBookList
			// build identical SQL.
			strSQL.Append(" Book_Info.* from Book_Info,Shelf_Info,Book_Shelf_Rel ");
			strSQL.Append(" where Shelf_Info.SID=Book_Shelf_Rel.SID ");
			strSQL.Append(" and Book_Shelf_Rel.BID=Book_Info.BID");

			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//查询图书库里存在的图书
		public DataSet GetSearchGroupBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" Book_Info.* from Book_Info,Shelf_Info,Book_Shelf_Rel ");
			strSQL.Append(" where Shelf_Info.SID=Book_Shelf_Rel.SID ");
			strSQL.Append(" and Book_Shelf_Rel.BID=Book_Info.BID");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//查询桌边小书架里存在的图书
		public DataSet GetSearchBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" Book_Info.* from Book_Info,Shelf_Info,Book_Shelf_Rel ");
			strSQL.Append(" where Shelf_Info.SID=Book_Shelf_Rel.SID ");
			strSQL.Append(" and Book_Shelf_Rel.BID=Book_Info.BID");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//按标签查询图书
		public DataSet GetRemarkBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			// The join through remark_book_rel returns a book once per tag it carries, unless
			// filterSQL narrows the tag.
			strSQL.Append(" book_info.* from book_info,remark_book_rel ");
			strSQL.Append("where book_info.BID=remark_book_rel.BID");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//最新图书
		public DataSet GetNewBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			// GetMyBookList and GetMyFirstBookList build this same query.
			strSQL.Append(" book_info.* from book_info where 1=1 ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//最受好评的图书
		public DataSet GetMaxBook(string filterSQL, int topNum)
		{
			string orderBySQL = "tt.cnt desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info");
			// tt counts BType 2 notes per book, so books with none are excluded and the rest sort
			// by that count.
			strSQL.Append(",(select BID,count(*) as cnt from note_info where BType=2 group by BID) tt");
			strSQL.Append(" where book_info.BID=tt.BID ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}


		//图书漂流最多的本数
		public DataSet GetMaxNumBook(string filterSQL, int topNum)
		{
			string orderBySQL = "tt.cnt desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info");
			// tt counts books sharing each Title, so every copy carries its title's count and the
			// most duplicated titles come first.
			strSQL.Append(",(select Title,count(*) as cnt from book_info group by Title) tt");
			strSQL.Append(" where book_info.Title=tt.Title ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}


		//漂流的图书

		public DataSet GetMyBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info where 1=1 ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//我发起的图书
		public DataSet GetMyFirstBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info where 1=1 ");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		//毛遂自荐图书

		public DataSet GetMyFlowBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			// Books are joined to their status 0 notes of BType 2, so a book with several such
			// notes is returned once per note.
			strSQL.Append(" book_info.* from book_info,note_info");
			strSQL.Append(" where book_info.BID=note_info.BID ");
			strSQL.Append(" and note_info.status=0 and note_info.BType=2");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}

		public DataSet GetMyGetBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info,note_info");
			strSQL.Append(" where book_info.BID=note_info.BID ");
			// Same query as GetMyFlowBookList, but for notes of BType 1.
			strSQL.Append(" and note_info.status=0 and note_info.BType=1");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}


		public DataSet GetMyReadBookList(string filterSQL, int topNum)
		{
			string orderBySQL = "Book_Info.Create_DT desc ";

			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			strSQL.Append("select ");
			if (topNum > 0)
				strSQL.Append(" top " + topNum.ToString());
			strSQL.Append(" book_info.* from book_info,note_info");
			strSQL.Append(" where book_info.BID=note_info.BID ");
			// Same query again, for notes of BType 3.
			strSQL.Append(" and note_info.status=0 and note_info.BType=3");
			if (filterSQL.Trim().Length > 0)
				strSQL.Append(" and " + filterSQL);
			if (orderBySQL.Length > 0)
				strSQL.Append(" order by " + orderBySQL);
			return ExecuteDataset(strSQL.ToString());
		}


		//询问图书漂流人数，查看图书评论人数

		public DataSet GetBookTotal(int BookID)
		{
			System.Text.StringBuilder strSQL = new System.Text.StringBuilder();
			// Returns two rows: tp '1' counts the book's BType 2 notes and tp '2' counts all its
			// notes. The differing tp keeps union from merging the rows when the counts are equal.
			strSQL.Append("(select '1' as tp,count(*) as cnt from note_info where BID=" + BookID.ToString() + " and BType=2 )");
			strSQL.Append(" union (select '2' as tp,count(*) as cnt from note_info where BID=" + BookID.ToString() + ")");
			return ExecuteDataset(strSQL.ToString());
		}


		//文件上传
		public cMyResult UpdateBookImage(int BookID, string strImg, bool IsBookMgr)
		{
			cMyResult myResult = new cMyResult();
			string strSQL;
			// A book manager's upload sets both photo and phobk to the same path; otherwise only
			// photo changes. Failures return ex.Message.
			if (IsBookMgr)
			{
				strSQL = " update Book_Info set Photo=" + QuotedToDBStr(strImg) + ",phobk=" + QuotedToDBStr(strImg) + " where bid=" + BookID.ToString();
			}
			else
			{
				strSQL = " update book_info set photo=" + QuotedToDBStr(strImg) + " where bid=" + BookID.ToString();
			}

			try
			{
				ExecuteNonQuery(strSQL);
				myResult.HasError = false;
				myResult.Message = "成功上传图片文件";
			}
			catch (Exception ex)
			{
				myResult.HasError = true;
				myResult.Message = ex.Message;
			}
			return myResult;
		}

		// 移动对象或从分享中删除
		/*
		returnstatus
		1不存在
		0成功
		2目标中没有这本书，不能删除
		3目标中存在此图书，不能添加
		*/
		public cMyResult MoveBook(string objType, int objID, string cno, int operID, int operation)
		{	//operation 操作，0删除，1增加
			// The outcome code is a string in Message: "1" means no book with this cno is held by
			// operID, "2" means removal was asked but the book is not on the target, "3" means
			// adding was asked but it is already there, and "0" means done. HasError is true only
			// when the final statement throws.
			cMyResult myResult = new cMyResult();
			string strSQL = "";
			strSQL = "select bid from book_info where cno=" + QuotedToDBStr(cno) + " and c_account=" + operID.ToString();
			// The book is looked up by cno among books whose c_account is operID, and a result of
			// 0 is treated as not found.
			int BookID = ExecuteScalar(strSQL, 0);
			if (BookID == 0)
			{
				myResult.HasError = false;
				myResult.Message = "1"; //图书不存在
				return myResult;
			}

			//判断是否存在
			strSQL = "select count(*) from book_shelf_rel r,shelf_info s where s.stype=" + QuotedToDBStr(objType.ToString()) + " and s.bloneid=" + objID.ToString();
			// IsExists counts links between this book and shelves of type objType whose BloneID is
			// objID.
			strSQL = strSQL + " and s.sid=r.sid and r.bid=" + BookID.ToString();
			int IsExists = ExecuteScalar(strSQL, 0);
			// An operation of 0 removes; any other value adds.
			if (operation == 0)
			{ //删除
				// Removal deletes every shelf link of the book, not only the link to the target
				// shelf.
				if (IsExists != 0)
					strSQL = " delete Book_Shelf_Rel where bid=" + BookID.ToString();
				else
				{
					myResult.HasError = false;
					myResult.Message = "2"; //此图书不存在，不能删除
					return myResult;
				}
			}
			else//增加
			{
				if (IsExists != 0)
				{
					myResult.HasError = false;
					myResult.Message = "3"; //此图书已经存在，不能添加
					return myResult;
				}
				else
				{ //添加前清除原来可能存在的记录
					// Before adding, all existing links of the book are removed, then one link is
					// inserted for each shelf matching SType and BloneID. If none match, the book
					// ends up on no shelf while Message still reports "0".
					strSQL = " delete Book_Shelf_Rel where bid=" + BookID.ToString();
					strSQL += " insert into Book_Shelf_Rel (sid,bid)";
					strSQL = strSQL + " select SID," + BookID.ToString() + " from Shelf_Info where SType=" + QuotedToDBStr(objType) + " and BloneID=" + objID.ToString();
				}

			}

			// The delete, or the delete plus insert, runs as one batch through a single
			// ExecuteNonQuery.
			try
			{
				ExecuteNonQuery(strSQL);
				myResult.HasError = false;
				myResult.Message = "0"; //转移漂流图书成功
			}
			catch (Exception ex)
			{
				myResult.HasError = true;
				myResult.Message = ex.Message;
			}
			return myResult;
		}
	}}
