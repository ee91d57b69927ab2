/*
 * Holds one complaint record from the lodge table in private fields behind properties, and writes
 * it back with SQL text built from those fields. The id constructor loads the fields from the
 * database; Add inserts them as a new row, Edit overwrites the row whose id equals _id, and Delete
 * removes it. The orderid, linkman, linknumber and email setters throw ArgumentException for
 * values longer than their stated sizes. The static List returns complaints joined to the admin
 * who checks them, as a DataView.
 */
using System;
using System.Data;
using VELNORIA.Utility;

namespace VELNORIA.Commons
{
	/// <summary>
	/// 投诉信息类
	/// </summary>
	public class lodge : cMyDataOptBase
	{
		public lodge()
		{
		}
		
		/// <summary>
		/// Reads the row with this id; if none matches, the fields keep their initial values, such
		/// as id -1 and checker -1, because field initializers run before this body.
		/// </summary>
		public lodge(int id)
		{
			string sql="select * from lodge where id='"+id+"'";
			IDataReader reader=ExecuteReader(sql);
			try
			{
				if(reader.Read())
				{
					// Each column is cast directly to its field type; if a cast throws, the
					// finally block below still closes the reader.
					_id=(int)reader["id"];
					_submittime=(DateTime)reader["submittime"];
					_disposetime=(DateTime)reader["disposetime"];
					_status=(int)reader["status"];
					_level=(int)reader["level"];
					_orderid=(string)reader["orderid"];
					_linkman=(string)reader["linkman"];
					_linknumber=(string)reader["linknumber"];
					_email=(string)reader["email"];
					_result=(string)reader["result"];
					_content=(string)reader["content"];
					_checker=(int)reader["checker"];
				}
			}
			finally
			{
				reader.Close();
			}
			reader=null;
		}

		#region 实体属性

		/// <summary>
		/// 编码 属性说明
		/// </summary>
		private int _id = -1;

		public int id
		{
			set{ _id= value;}
			get{return _id;}
		}

		/// <summary>
		/// 投诉时间 属性说明
		/// </summary>
		private DateTime _submittime= DateTime.Now;
		
		public DateTime submittime
		{
			set{ _submittime= value;}
			get{return _submittime;}
		}

		/// <summary>
		/// 处理时间 属性说明
		/// </summary>
		private DateTime _disposetime= DateTime.Now;
		
		public DateTime disposetime
		{
			set{ _disposetime= value;}
			get{return _disposetime;}
		}

		/// <summary>
		/// 处理状态 属性说明
		/// </summary>
		private int _status=0;

		public int status
		{
			set{ _status= value;}
			get{return _status;}
		}

		/// <summary>
		/// 投诉类型 属性说明
		/// </summary>
		private int _level=0;

		public int level
		{
			set{ _level= value;}
			get{return _level;}
		}

		/// <summary>
		/// 订单编号 属性说明
		/// </summary>
		private string _orderid="";

		public string orderid
		{
			set{ 
				// Values over 16 characters throw ArgumentException and the stored value stays
				// unchanged; exactly 16 is accepted.
				if (value.Length > 16 )
				{
					throw new ArgumentException("订单号属性只允许16个字符！");
				}
				else
				{
					_orderid= value;
				}
			}
			get{return _orderid;}
		}

		/// <summary>
		/// 联系人 属性说明
		/// </summary>
		private string _linkman="";

		public string linkman
		{
			set{ 
				// Same check as orderid with a limit of 20 characters.
				if (value.Length > 20 )
				{
					throw new ArgumentException("联系人属性只允许20个字符！");
				}
				else
				{
					_linkman= value;
				}
			}
			get{return _linkman;}
		}

		/// <summary>
		/// 联系电话 属性说明
		/// </summary>
		private string _linknumber="";

		public string linknumber
		{
			set{ 
				// Same check with a limit of 20 characters.
				if (value.Length > 20 )
				{
					throw new ArgumentException("联系电话属性只允许20个字符！");
				}
				else
				{
					_linknumber= value;
				}
			}
			get{return _linknumber;}
		}

		/// <summary>
		/// 电子邮件 属性说明
		/// </summary>
		private string _email="";

		public string email
		{
			set{ 
				// Same check with a limit of 100 characters.
				if (value.Length > 100 )
				{
					throw new ArgumentException("电子邮件属性只允许100个字符！");
				}
				else
				{
					_email= value;
				}
			}
			get{return _email;}
		}

		/// <summary>
		/// 处理结果 属性说明
		/// </summary>
		private string _result="";

		public string result
		{
			set{ 
				if (value.Length > 2147483647 )
				{
					throw new ArgumentException("处理结果属性只允许2147483647个字符！");
				}
				else
				{
					_result= value;
				}
			}
			get{return _result;}
		}

		/// <summary>
		/// 投诉内容 属性说明
		/// </summary>
		private string _content="";

		public string content
		{
			set{ 
				if (value.Length > 2147483647 )
				{
					throw new ArgumentException("投诉内容属性只允许2147483647个字符！");
				}
				else
				{
					_content= value;
				}
			}
			get{return _content;}
		}

		/// <summary>
		/// 接受处理者 属性说明
		/// </summary>
		private int _checker=-1;

		public int checker
		{
			set{ _checker= value;}
			get{return _checker;}
		}
		#endregion	
		

		#region 增加修改删除方法

		/// <summary>
		/// 增加新纪录
		/// </summary>
		public void Add()
		{

			// id is not in the column list, so the database supplies it and _id keeps its old
			// value after the insert; dates go in as text from DateTime.ToString, strings through
			// cMyString.ToDBStr inside quotes, and status, level and checker as numbers.
			string strSql="insert into lodge(submittime,disposetime,status,level,orderid,linkman,linknumber,email,result,content,checker) values('" +cMyString.ToDBStr(_submittime.ToString()) + "','" +cMyString.ToDBStr(_disposetime.ToString()) + "'," +_status + "," +_level + ",'" +cMyString.ToDBStr(_orderid) + "','" +cMyString.ToDBStr(_linkman) + "','" +cMyString.ToDBStr(_linknumber) + "','" +cMyString.ToDBStr(_email) + "','" +cMyString.ToDBStr(_result) + "','" +cMyString.ToDBStr(_content) + "'," +_checker+")";

			ExecuteNonQuery(strSql);
		}

		/// <summary>
		/// 修改一条纪录
		/// </summary>
		public void Edit()
		{

			// Every column is overwritten with the current field values for the row whose id
			// equals _id; on an object that was never loaded or given an id, _id is -1.
			string strSql="update lodge set  "+"submittime ='" +cMyString.ToDBStr(_submittime.ToString())+"'" + ",disposetime ='" +cMyString.ToDBStr(_disposetime.ToString())+"'" + ",status =" +_status + ",level =" +_level + ",orderid ='" +cMyString.ToDBStr(_orderid)+"'" + ",linkman ='" +cMyString.ToDBStr(_linkman)+"'" + ",linknumber ='" +cMyString.ToDBStr(_linknumber)+"'" + ",email ='" +cMyString.ToDBStr(_email)+"'" + ",result ='" +cMyString.ToDBStr(_result)+"'" + ",content ='" +cMyString.ToDBStr(_content)+"'" + ",checker =" +_checker+" where id='"+_id+"'";

			ExecuteNonQuery(strSql);
		}

		/// <summary>
		/// 删除一条纪录
		/// </summary>
		public void Delete()
		{

			// Uses the id property, which returns _id.
			string strSql="delete from  lodge where id="+id;

			ExecuteNonQuery(strSql);
		}

		#endregion	

		#region 查询方法

		/// <summary>
		/// 获得实体集合，用DataView包装。
		/// </summary>
		/// <param name="searchStr">查询的词语</param>
		/// <param name="orderString">排序的词语</param>
		/// <returns>实体集合</returns>
		public static DataView List(string searchStr,string orderString)
		{
			// An empty orderString becomes "id desc", so List("", "") runs the query ending in
			// "where 1=1 order by id desc".
			if (orderString=="")
			{
				orderString = "id desc";
			}

			// The left join keeps complaints whose checker matches no admin_user row, with
			// Real_Name and Admin_ID null; "where 1=1" lets searchStr be added after " and " or
			// left out.
			string strSql="select admin_user.Real_Name,admin_user.Admin_ID,lodge.* from lodge left join admin_user on lodge.checker=admin_user.admin_id  where 1=1 " + ((searchStr=="")? "":" and "+searchStr+" ") + ((orderString=="")? "":"order by "+orderString);
			
			// The caller gets the DefaultView of the first table, which it can sort or filter
			// further without another query.
			return ExecuteDataset(strSql).Tables[0].DefaultView;
		}

		#endregion
	}
}
