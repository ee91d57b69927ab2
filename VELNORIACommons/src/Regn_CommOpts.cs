/*
 * Reads and maintains province and city rows using the data methods inherited from cMyDataOptBase.
 * Read methods build SQL text by concatenation and add a Status_Name column: '停用了' when Status is
 * -1, and '可用' for any other value, including NULL. Inserts and deletes call stored procedures and
 * turn the procedure's smallint return value into a cMyResult. Updates run a built UPDATE
 * statement and count as successful when it affects at least one row. A caller normally gets a
 * blank row from NewProvinceRow or NewCityRow, fills its columns, and passes it to InsertProvince
 * or InsertCity.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;

using VELNORIA.Utility;

namespace VELNORIA.Commons
{
    /// <summary>
    /// 注册的公共类
    /// </summary>
    public class Regn_CommOpts:cMyDataOptBase
	{
		public Regn_CommOpts()
		{
		}

		#region 省份地区处理函数
		/// <summary>
		/// 获取所有的省份
		/// </summary>
		/// <returns>数据集</returns>
		public DataSet GetProvinceList(string filterSQL)
		{
			string strSQL="SELECT *,(case Status when -1 then '停用了' else '可用' end ) as Status_Name FROM Province_Info ";
			// filterSQL goes in verbatim as the WHERE condition, so it must be valid SQL against
			// Province_Info columns. An empty string returns every province. A null is not equal
			// to "", so it adds a bare "WHERE ".
			if(filterSQL!="")
				strSQL=strSQL+"WHERE "+filterSQL;
			// The leading space keeps ORDER BY apart from the end of the filter. Rows sort by
			// List_Order and then by name, so rows with equal List_Order come out alphabetically.
			strSQL+=" order by List_Order,Province_Name ";

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 根据省ID获取省份的信息
		/// </summary>
		/// <param name="provinceId">省份ID</param>
		/// <returns>数据集</returns>
		public DataSet GetProvinceInfo(int provinceId)
		{
			string strSQL="SELECT *,(case Status when -1 then '停用了' else '可用' end ) as Status_Name from Province_Info ";
            // provinceId is an int, so it goes into the SQL as a plain numeric literal and needs
            // no quoting.
            strSQL = strSQL + "WHERE Province_ID=" + provinceId;
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 根据省ID获取省份的名称
		/// </summary>
		/// <param name="provinceId">省份ID</param>
		/// <returns>省份名称</returns>
		public string GetProvinceName(int provinceId)
		{
			string strSQL="SELECT Province_Name from Province_Info ";
            strSQL = strSQL + "WHERE Province_ID=" + provinceId;
			return ExecuteScalar(strSQL,"");
		}

	
		/// <summary>
		/// 创建一个新的省份行
		/// </summary>
		/// <returns>行</returns>
		public DataRow NewProvinceRow()
		{
			// The returned row has Province_Info's shape and is meant to be filled and then passed
			// to InsertProvince.
			return NewTableRow("Province_Info");
		}

		/// <summary>
		/// 插入一个省份行
		/// </summary>
		/// <param name="drProvince">要插入的省份行</param>
		/// <returns>操作结果</returns>
		public cMyResult InsertProvince(DataRow drProvince)
		{
			SqlParameter[] param;
			int retVal;

			param = new SqlParameter[] {
					new SqlParameter("@Country_ID",drProvince["Country_ID"]),
					new SqlParameter("@Province_Code",drProvince["Province_Code"]),
					new SqlParameter("@Province_Name",drProvince["Province_Name"]),
					new SqlParameter("@Description",drProvince["Description"]),
					new SqlParameter("@Capital_City_ID",drProvince["Capital_City_ID"]),
					new SqlParameter("@List_Order",drProvince["List_Order"]),
					new SqlParameter("@Status",drProvince["Status"]),
					new SqlParameter("@Province_ID",-1),
					new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt)};
			param[7].Direction= ParameterDirection.Output;
			param[8].Direction= ParameterDirection.ReturnValue;

			ExecuteNonQuery("procAddProvince",param);

			// The return value comes back as an object, so it is parsed from its string form into
			// a short.
			retVal=short.Parse(param[8].Value.ToString());

			cMyResult retValue=new cMyResult();
			// The procedure's return codes are: 0 means inserted, and the new id is stored in the
			// result under "Province_ID"; -1 means the province already exists; any other code is
			// reported as an unknown error.
			switch(retVal)
			{
				case 0:
					retValue.HasError=false;
					retValue.Message="新增省份成功";
					retValue.PutValue("Province_ID",param[7].Value);
					break;
				case -1:
					retValue.HasError=true;
					retValue.ErrorCode="Province.ExistProvince";
					retValue.Message="已经存在该省份";
					break;
				default:
					retValue.HasError=true;
					retValue.ErrorCode="Common.Unknow.Error";
					retValue.Message="未知错误";
					break;
			}
			return retValue;
		}

		/// <summary>
		/// 修改一个省份行
		/// </summary>
		/// <param name="drProvince">要修改的省份行</param>
		/// <returns>操作结果</returns>
		public cMyResult UpdateProvince(DataRow drProvince)
		{
			string strSQL;
			int retInt;

			strSQL="UPDATE Province_Info SET ";
			// Text columns pass through QuotedToDBStr. List_Order and Status are inserted with raw
			// ToString, so they must hold numeric values. Country_ID and Capital_City_ID are not
			// part of the SET list and keep their stored values.
			strSQL=strSQL+"Province_Code="+QuotedToDBStr(drProvince["Province_Code"]);
			strSQL=strSQL+",Province_Name="+QuotedToDBStr(drProvince["Province_Name"]);
			strSQL=strSQL+",List_Order="+drProvince["List_Order"].ToString();
			strSQL=strSQL+",Description="+QuotedToDBStr(drProvince["Description"]);
			strSQL=strSQL+",Status="+drProvince["Status"].ToString();
			strSQL=strSQL+" WHERE Province_ID="+drProvince["Province_ID"].ToString();

			retInt=ExecuteNonQuery(strSQL);
			cMyResult retValue=new cMyResult();
			// If no rows are affected, no row has this Province_ID, and the result reports that
			// the province does not exist.
			if(retInt>0)
			{
				retValue.HasError=false;
				retValue.Message="修改省份成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="不存在指定的省份";				
			}
			return retValue;
		}

		/// <summary>
		/// 删除一个省份
		/// </summary>
		/// <param name="provinceId">要删除的省ID</param>
		/// <returns>操作结果</returns>
		public cMyResult DeleteProvince(int provinceId)
		{
			SqlParameter[] param;
			int retVal;

			param = new SqlParameter[] {
					new SqlParameter("@Province_ID",provinceId),
					new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt)};
			// The procedure's status code arrives only through this ReturnValue parameter, which
			// is index 1.
			param[1].Direction= ParameterDirection.ReturnValue;

			ExecuteNonQuery("procDeleteProvince",param);

			retVal=short.Parse(param[1].Value.ToString());

			cMyResult retValue=new cMyResult();
			// Code -1 means cities still belong to the province. Code -2 means the province is
			// used elsewhere. Only the unknown-code branch sets an ErrorCode.
			switch(retVal)
			{
				case 0:
					retValue.HasError=false;
					retValue.Message="删除省份成功";
					break;
				case -1:
					retValue.HasError=true;
					retValue.Message="有城市，不能删除";
					break;
				case -2:
					retValue.HasError=true;
					retValue.Message="有地方在使用，不能删除";
					break;
				default:
					retValue.HasError=true;
					retValue.ErrorCode="Common.Unknow.Error";
					retValue.Message="未知错误";
					break;
			}
			return retValue;
		}
		#endregion

		#region 城市地区处理函数
		/// <summary>
		/// 获取所有的城市
		/// </summary>
		/// <returns>数据集</returns>
		public DataSet GetCityList(string filterSQL)
		{
			string strSQL="SELECT  *,(case Status when -1 then '停用了' else '可用' end ) as Status_Name FROM City_Info ";
			// As in GetProvinceList, only an empty string skips the WHERE clause. The filter must
			// name City_Info columns.
			if(filterSQL!="")
				strSQL=strSQL+"WHERE "+filterSQL;
			strSQL+=" order by List_Order,City_Name ";

			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 根据省ID获取城市查询结果
		/// </summary>
		/// <param name="provinceID">省ID</param>
		/// <returns>城市列表数据集</returns>
		public DataSet GetCityList(int provinceID)
		{
            // For example, provinceID 5 becomes the filter "Province_ID=5" and goes through the
            // string overload, so cities come back in the same order.
            return GetCityList("Province_ID=" + provinceID);
		}

		/// <summary>
		/// 根据城市ID获取城市的信息
		/// </summary>
		/// <param name="cityId">城市ID</param>
		/// <returns>数据集</returns>
		public DataSet GetCityInfo(int cityId)
		{
			string strSQL="SELECT *,(case Status when -1 then '停用了' else '可用' end ) as Status_Name FROM City_Info ";
            strSQL = strSQL + "WHERE City_ID=" + cityId;
			return ExecuteDataset(strSQL);
		}

		/// <summary>
		/// 根据城市ID获取城市名称
		/// </summary>
		/// <param name="cityId">城市ID</param>
		/// <returns>城市名称</returns>
		public string GetCityName(int cityId)
		{
			string strSQL="SELECT City_Name from City_Info ";
            strSQL = strSQL + "WHERE City_ID=" + cityId;
			return ExecuteScalar(strSQL,"");
		}

	
		/// <summary>
		/// 创建一个新的城市行
		/// </summary>
		/// <returns>行</returns>
		public DataRow NewCityRow()
		{
			// This gives a blank City_Info row for the caller to fill before calling InsertCity.
			return NewTableRow("City_Info");
		}

		/// <summary>
		/// 插入一个城市行
		/// </summary>
		/// <param name="drCity">要插入的城市行</param>
		/// <returns>操作结果</returns>
		public cMyResult InsertCity(DataRow drCity)
		{
			SqlParameter[] param;
			int retVal;

			// Here index 6 is the output City_ID and index 7 is the return value, one position
			// earlier than in InsertProvince because there is no Capital_City_ID.
			param = new SqlParameter[] {
					new SqlParameter("@Province_ID",drCity["Province_ID"]),
					new SqlParameter("@City_Code",drCity["City_Code"]),
					new SqlParameter("@City_Name",drCity["City_Name"]),
					new SqlParameter("@Description",drCity["Description"]),
					new SqlParameter("@List_Order",drCity["List_Order"]),
					new SqlParameter("@Status",drCity["Status"]),
					new SqlParameter("@City_ID",-1),
					new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt)};
			param[6].Direction= ParameterDirection.Output;
			param[7].Direction= ParameterDirection.ReturnValue;

			ExecuteNonQuery("procAddCity",param);

			retVal=short.Parse(param[7].Value.ToString());

			cMyResult retValue=new cMyResult();
			switch(retVal)
			{
				case 0:
					retValue.HasError=false;
					retValue.Message="新增城市成功";
					retValue.PutValue("City_ID",param[6].Value);
					break;
				case -1:
					retValue.HasError=true;
					// A duplicate city reports the same ErrorCode string as a duplicate province
					// in InsertProvince.
					retValue.ErrorCode="Province.ExistProvince";
					retValue.Message="已经存在该城市";
					break;
				default:
					retValue.HasError=true;
					retValue.ErrorCode="Common.Unknow.Error";
					retValue.Message="未知错误";
					break;
			}
			return retValue;
		}

		/// <summary>
		/// 修改一个城市行
		/// </summary>
		/// <param name="drCity">要修改的城市行</param>
		/// <returns>操作结果</returns>
		public cMyResult UpdateCity(DataRow drCity)
		{
			string strSQL;
			int retInt;

			strSQL="UPDATE City_Info SET ";
			// Province_ID is not in the SET list, so this update cannot move a city to another
			// province.
			strSQL=strSQL+"City_Code="+QuotedToDBStr(drCity["City_Code"]);
			strSQL=strSQL+",City_Name="+QuotedToDBStr(drCity["City_Name"]);
			strSQL=strSQL+",List_Order="+drCity["List_Order"].ToString();
			strSQL=strSQL+",Description="+QuotedToDBStr(drCity["Description"]);
			strSQL=strSQL+",Status="+drCity["Status"].ToString();
			strSQL=strSQL+" WHERE City_ID="+drCity["City_ID"].ToString();

			retInt=ExecuteNonQuery(strSQL);
			cMyResult retValue=new cMyResult();
			if(retInt>0)
			{
				retValue.HasError=false;
				retValue.Message="修改城市成功";
			}
			else
			{
				retValue.HasError=true;
				retValue.Message="不存在指定的城市";				
			}
			return retValue;
		}
        /// <summary>
        /// 修改城市行
        /// </summary>
        /// <param name="cityID">城市ID</param>
        /// <param name="cityName">城市名称</param>
        /// <param name="listOrder">序号</param>
        /// <param name="status">状态</param>
        /// <returns>操作结果</returns>
        public cMyResult UpdateCity(int cityID,string cityName,int listOrder,int status)
        {
            string strSQL;
            int retInt;

            // This overload changes only name, order and status. City_Code and Description stay as
            // stored.
            strSQL = "UPDATE City_Info SET ";
            strSQL = strSQL + "City_Name=" + QuotedToDBStr(cityName);
            strSQL = strSQL + ",List_Order=" + listOrder.ToString();
            strSQL = strSQL + ",Status=" + status.ToString();
            strSQL = strSQL + " WHERE City_ID=" + cityID.ToString();

            retInt = ExecuteNonQuery(strSQL);
            cMyResult retValue = new cMyResult();
            if (retInt > 0)
            {
                retValue.HasError = false;
                retValue.Message = "修改城市成功";
            }
            else
            {
                retValue.HasError = true;
                retValue.Message = "不存在指定的城市";
            }
            return retValue;
        }
		/// <summary>
		/// 删除一个城市
		/// </summary>
		/// <param name="cityId">要删除的城市行ID</param>
		/// <returns>操作结果</returns>
		public cMyResult DeleteCity(int cityId)
		{
			SqlParameter[] param;
			int retVal;

			param = new SqlParameter[] {
					new SqlParameter("@City_ID",cityId),
					new SqlParameter("RETURN_VALUE",SqlDbType.SmallInt)};
			param[1].Direction= ParameterDirection.ReturnValue;

			ExecuteNonQuery("procDeleteCity",param);

			retVal=short.Parse(param[1].Value.ToString());

			cMyResult retValue=new cMyResult();
			// This procedure has only one refusal code: -1, meaning the city is in use elsewhere.
			switch(retVal)
			{
				case 0:
					retValue.HasError=false;
					retValue.Message="删除城市成功";
					break;
				case -1:
					retValue.HasError=true;
					retValue.Message="有地方在使用，不能删除";
					break;
				default:
					retValue.HasError=true;
					retValue.ErrorCode="Common.Unknow.Error";
					retValue.Message="未知错误";
					break;
			}
			return retValue;
		}
		#endregion

	}
}
