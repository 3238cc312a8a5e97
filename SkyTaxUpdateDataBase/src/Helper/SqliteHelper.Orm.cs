/*
 * Maps objects to SQLite rows and back by reflection, matching property names to column names
 * exactly. For writes, the Insert and Update methods take the table's columns from GetTableColumns
 * and keep those that are also properties of the given type. GetObject2RelationSql then builds one
 * parameterized statement plus one parameter array per object. The resulting Hashtable goes to
 * SqliteHelperBase.ExcuteSQLByTransAndParams. For reads, a select * copies each non-NULL column
 * into the same-named property through its string form. Most errors go to
 * MyException.HandleException and become null or -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data.Common;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace Sky.Tax.UpdateDataBase.Helper
{
    public partial class SqliteHelper : IDatabaseAccess
    {

        #region ORM 对象关系映射
        /// <summary>
        /// Builds the statement from the columns in intersectedColumnNames that objs[0] also has as
        /// properties, keeping their order. For UPDATE the primaryKey column is left out of the SET
        /// list and used in the where clause. Returns a Hashtable with one entry: the SQL text
        /// mapped to a List&lt;SQLiteParameter[]&gt; with one array per object, in objs order.
        /// Returns null after HandleException on any error. objs must be non-empty, and every
        /// object is expected to have objs[0]'s properties.
        /// </summary>
        private Hashtable GetObject2RelationSql(IList<object> objs, List<string> intersectedColumnNames, string tableName, DMLTYPE sqlDMLType, string primaryKey = null)
        {
            try
            {
                Hashtable rtnHashtable = new Hashtable();
                List<SQLiteParameter[]> paramSqlsList = new List<SQLiteParameter[]>();
                StringBuilder sqlSb = new StringBuilder();
                // Properties come from the first object's runtime type, not from the Type given to
                // the public callers. Only their names are used to pick columns.
                PropertyInfo[] piList = objs[0].GetType().GetProperties();

                // 项目中的属性列表
                Dictionary<string, object> tempNVDics = piList.AsEnumerable().
                    Select(x => new { Name = x.Name, Value = x.GetValue(objs[0], null) }).Distinct().
                    ToDictionary(k => k.Name, v => v.Value);

                Dictionary<string, Type> dicsProppertyInfo = piList.AsEnumerable().
                    Select(x => new { Name = x.Name, Value = x.PropertyType }).Distinct().
                    ToDictionary(k => k.Name, v => v.Value);




                List<string> forUsedColumnNames = new List<string>();
                StringBuilder insertFieldsSb = new StringBuilder();
                StringBuilder insertParamsSb = new StringBuilder();
                StringBuilder updateSqlSb = new StringBuilder();

                // Example: columns [id, name, age] with primaryKey "id" give "id,name,age," and
                // "@id,@name,@age," and set list "name=@name,age=@age,", before the trailing
                // commas are trimmed.
                intersectedColumnNames.ForEach(x =>
                {
                    if (tempNVDics.ContainsKey(x))
                    {
                        forUsedColumnNames.Add(x);
                        insertFieldsSb.Append(x + ",");
                        insertParamsSb.Append("@" + x + ",");

                        // string.Equals here is ordinal and case-sensitive, so primaryKey must
                        // match the column name's case. For INSERT primaryKey is null, so every
                        // column lands in the unused set list.
                        if (!string.Equals(x, primaryKey))
                        {
                            updateSqlSb.Append(x + "=@" + x + ",");
                        }
                    }
                });

                // Drops each trailing comma. An empty builder makes Remove throw
                // ArgumentOutOfRangeException, which the catch turns into a null result. That
                // happens when no column matched, or for UPDATE when the key is the only matched
                // column.
                insertFieldsSb.Remove(insertFieldsSb.Length - 1, 1);
                insertParamsSb.Remove(insertParamsSb.Length - 1, 1);
                updateSqlSb.Remove(updateSqlSb.Length - 1, 1);

                // With the example above, INSERT yields "insert into T (id,name,age) values
                // (@id,@name,@age)" and UPDATE yields "update T set name=@name,age=@age where
                // id=@id". Any other DMLTYPE leaves the SQL text empty.
                switch (sqlDMLType)
                {
                    case DMLTYPE.INSERT:
                        sqlSb.Append(string.Format("insert into {0} ", tableName));
                        sqlSb.Append("(");
                        sqlSb.Append(insertFieldsSb);
                        sqlSb.Append(")");
                        sqlSb.Append(" values ");
                        sqlSb.Append("(");
                        sqlSb.Append(insertParamsSb);
                        sqlSb.Append(")");
                        break;
                    case DMLTYPE.UPDATE:
                        sqlSb.Append(string.Format("update {0} set {1} where {2}", tableName, updateSqlSb.ToString(), primaryKey + "=@" + primaryKey));
                        break;
                    default:
                        break;
                }


                //获取每个对象的参数值相关SQLiteParameter[]
                foreach (object obj in objs)
                {

                    // Values are read from each object's own runtime type, and a null value
                    // becomes DBNull.Value so SQLite stores NULL. An object lacking one of the
                    // used columns makes the lookups below throw KeyNotFoundException.
                    Dictionary<string, object> paramNVDics = obj.GetType().GetProperties().AsEnumerable().
                        Select(x => new { Name = x.Name, Value = x.GetValue(obj, null) == null ? DBNull.Value : x.GetValue(obj, null) }).Distinct().
                        ToDictionary(k => k.Name, v => v.Value);

                    // One slot per used column, so each array lines up with the parameters named
                    // in the SQL.
                    SQLiteParameter[] paramsArr = new SQLiteParameter[forUsedColumnNames.Count];


                    // INSERT parameters follow column order and pass values unconverted.
                    if (sqlDMLType == DMLTYPE.INSERT)
                    {
                        for (int i = 0; i < forUsedColumnNames.Count; i++)
                        {
                            paramsArr[i] = new SQLiteParameter("@" + forUsedColumnNames[i], paramNVDics[forUsedColumnNames[i]]);
                        }
                    }
                    else if (sqlDMLType == DMLTYPE.UPDATE)
                    {
                        // Non-key parameters are packed from slot 0 in column order, skipping the
                        // key, so with [id, name, age] they fill slots 0 and 1.
                        int paramindex = 0;
                        for (int i = 0; i < forUsedColumnNames.Count; i++)
                        {

                            if (!string.Equals(primaryKey, forUsedColumnNames[i]))
                            {
                                //为了解决对空对象转换type的问题
                                Type type = dicsProppertyInfo[forUsedColumnNames[i]];
                                // Convert.ChangeType cannot target Nullable<T>, so the underlying
                                // type is used instead. DBNull passes through untouched in both
                                // branches.
                                if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                                {
                                    NullableConverter nullableConverter = new NullableConverter(type);
                                    type = nullableConverter.UnderlyingType;
                                    paramsArr[paramindex++] = new SQLiteParameter("@" + forUsedColumnNames[i], Convert.IsDBNull(paramNVDics[forUsedColumnNames[i]]) ? DBNull.Value : Convert.ChangeType(paramNVDics[forUsedColumnNames[i]], type));
                                }
                                else
                                {
                                    paramsArr[paramindex++] = new SQLiteParameter("@" + forUsedColumnNames[i], Convert.IsDBNull(paramNVDics[forUsedColumnNames[i]]) ? DBNull.Value : Convert.ChangeType(paramNVDics[forUsedColumnNames[i]], dicsProppertyInfo[forUsedColumnNames[i]]));
                                }
                            }
                        }
                        // The key takes the last slot, giving @name, @age, @id in the example.
                        // This layout assumes primaryKey is one of the used columns.
                        paramsArr[forUsedColumnNames.Count - 1] = new SQLiteParameter("@" + primaryKey, paramNVDics[primaryKey]);
                    }

                    paramSqlsList.Add(paramsArr);
                }

                rtnHashtable.Add(sqlSb.ToString(), paramSqlsList);

                return rtnHashtable;
            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }
        }


        /// <summary>
        /// 根据对象组获取更新hashtable 
        /// 此方法要求
        /// 表的主键必须存在
        /// 对象中的字段名一定要完全与表中的字段对应
        /// 
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMUpdateSQLHashtable(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            // Null or empty input returns null, which the Update wrappers turn into -1.
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                // Intersect keeps the order of the type's properties and is case-sensitive.
                // Properties [id, name, Age] against columns [id, name, age, memo] give [id,
                // name], so Age is not written and memo is left alone.
                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.UPDATE, primaryKey);

                 

            }
            catch (Exception ex)
            {
                // Covers failures in GetTableColumns and reflection; GetObject2RelationSql handles
                // its own.
                MyException.HandleException(ex, true);
                return null;
            }

        }
        /// <summary>
        /// 根据对象获取更新hashtable
        /// 此方法要求：
        /// 表的主键必须存在
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMUpdateSQLHashtable(object obj, Type type, string tableName, string primaryKey)
        {
            // Single-object overload: wraps obj in a one-element list and otherwise works like the
            // list version.
            if (obj == null)
            {
                return null;
            }

            IList<object> objs = new List<object>();
            objs.Add(obj);

            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.UPDATE, primaryKey);



            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }

        /// <summary>
        /// 根据对象组获取插入Hashtable
        /// 
        /// 此方法要求：
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMInsertSQLHashtable(IList<object> objs, Type type, string tableName)
        {
            // Like the update version, but without a key: every matched column, including any key
            // column, is inserted with the object's value.
            if (objs == null || objs.Count == 0)
            {
                return null;
            }
            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;


            try
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.INSERT);

                 
            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }
             
        }

        /// <summary>
        /// 根据对象获取插入Hashtable
        /// 
        /// 此方法要求：
        /// 对象中的字段名一定要完全与表中的字段对应
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Hashtable GetORMInsertSQLHashtable(object obj, Type type, string tableName)
        {
            // Wraps obj in a one-element list, like the single-object update overload.
            if (obj == null)
            {
                return null;
            }

            IList<object> objs = new List<object>();
            objs.Add(obj);

            Hashtable rtnHashtable = new Hashtable();
            string updateSql = string.Empty;
            try 
            {
                //获取对象的属性名列表
                var objectPropertyNames = type.GetProperties().AsEnumerable().Select(x => x.Name).ToList<string>();

                //从数据表中获取字段名列表，要求数据表中没有多余的属性
                var tableColumnNames = this.GetTableColumns(tableName).AsEnumerable().Select(x => x.Field<string>("name")).ToList();

                var selectColumnNames = objectPropertyNames.Intersect(tableColumnNames).ToList();

                return GetObject2RelationSql(objs, selectColumnNames, tableName, DMLTYPE.INSERT);

                 

            }
            catch (Exception ex)
            {
                MyException.HandleException(ex, true);
                return null;
            }

        }
        /// <summary>
        /// 从数据表中获取对应的对象单个
        /// 跟下面的GetObjectsFromRelation<T>函数方法类似
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public T GetObjectFromRelation<T>(string tableName, string whereSql)
        {
            // T needs a public parameterless constructor. This call is outside the try, so a
            // failure here reaches the caller.
            T obj = Activator.CreateInstance<T>();
            string sqlSelect = string.Empty;
            // tableName and whereSql go into the SQL text as given, with whereSql written without
            // its where keyword: ("t_user", "id=3") gives "select * from t_user where id=3".
            if (string.IsNullOrEmpty(whereSql))
            {
                sqlSelect = string.Format("select * from {0}", tableName);
            }
            else
            {
                sqlSelect = string.Format("select * from {0} where {1}", tableName, whereSql);
            }

            try 
            {
                DataRow row = SqliteHelperBase.ExecuteDatarow(ConnectionString, sqlSelect, CommandTimeout);

                List<string> columnList = new List<string>();
                foreach (DataColumn col in row.Table.Columns)
                {
                    columnList.Add(col.ColumnName);
                }
                foreach (PropertyInfo pi in typeof(T).GetProperties())
                {
                    // A column is mapped only when its name equals a property name exactly,
                    // including case.
                    if (columnList.Contains(pi.Name))
                    {
                        // NULL columns are skipped, leaving the property at whatever T's
                        // constructor set.
                        if (row[pi.Name] != DBNull.Value)
                        {
                            // Values pass through their string form: an integer 42 becomes "42",
                            // which Convert.ChangeType turns into the property's type. An empty
                            // string is treated as null.
                            string val = string.IsNullOrEmpty(row[pi.Name].ToString()) ? null : row[pi.Name].ToString();
                            //为了解决对空对象转换type的问题
                            if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                            {
                                // ChangeType cannot target Nullable<T>, so the text converts to
                                // the underlying type: "7" becomes 7 for an int? property.
                                NullableConverter nullableConverter = new NullableConverter(pi.PropertyType);
                                pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, nullableConverter.UnderlyingType), null);
                            }
                            else
                            {
                                pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, pi.PropertyType), null);
                            }
                        }
                    }
                }
                return obj;
            }
            catch (Exception ex)
            {
                // Any exception is swallowed without HandleException and default(T) is returned,
                // which is null for reference types.
                return default(T);
            }
        }

        /// <summary>
        /// 从数据表中获取对应的对象集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public List<T> GetObjectsFromRelation<T>(string tableName, string whereSql = null)
        {

            var listClass = new List<T>();
            T obj;
            obj = default(T);
            string sqlSelect = string.Empty;
            if (string.IsNullOrEmpty(whereSql))
            {
                sqlSelect = string.Format("select * from {0}", tableName);
            }
            else
            {
                sqlSelect = string.Format("select * from {0} where {1}", tableName, whereSql);
            }

            try
            {
                DataTable dt = SqliteHelperBase.ExecuteDatatable(ConnectionString, sqlSelect, CommandTimeout);
                List<string> columnList = new List<string>();
                foreach (DataColumn col in dt.Columns)
                {
                    columnList.Add(col.ColumnName);
                }
                PropertyInfo[] pis;
                pis = typeof(T).GetProperties();
                // Each row gets a fresh instance, and an empty result gives an empty list.
                foreach (DataRow row in dt.Rows)
                {
                    obj = Activator.CreateInstance<T>();
                    foreach (PropertyInfo pi in pis)
                    {
                        if (columnList.Contains(pi.Name))
                        {
                            if (row[pi.Name] != DBNull.Value)
                            {
                                string val = string.IsNullOrEmpty(row[pi.Name].ToString()) ? null : row[pi.Name].ToString();
                                //为了解决对空对象转换type的问题
                                if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                                {
                                    NullableConverter nullableConverter = new NullableConverter(pi.PropertyType);
                                    pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, nullableConverter.UnderlyingType), null);
                                }
                                else
                                {
                                    pi.SetValue(obj, val == null ? null : Convert.ChangeType(val, pi.PropertyType), null);
                                }
                            }
                        }
                    }
                    listClass.Add(obj);
                }
                return listClass;
            }
            catch (Exception ex)
            {
                // Unlike the single-object version, failures are reported through HandleException
                // and return null.
                MyException.HandleException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// 插入单个对象到数据库关系型表中
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int InsertObject2Relation(object obj, Type type, string tableName)
        {
            // -1 means no statement was built, from null input or an error already handled.
            // Otherwise the result of ExcuteSQLByTransAndParams is returned.
            Hashtable rtnHT = GetORMInsertSQLHashtable(obj, type, tableName);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = SqliteHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }

        /// <summary>
        /// All objects share the one insert statement and get one parameter array each; -1 has the
        /// same meaning as for single inserts.
        /// </summary>
        public int BatchInsertObjects2Relation(IList<object> objs, Type type, string tableName)
        {
            Hashtable rtnHT = GetORMInsertSQLHashtable(objs, type, tableName);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = SqliteHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }

            return rtnFlag;

        }


        /// <summary>
        /// 修改单个对象到数据库关系型表中
        /// 数据表的主键名字一定要与对象的一致，否则无法对相关记录进行操作
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int UpdateObject2Realtion(object obj, Type type, string tableName, string primaryKey)
        {
            // Same -1 convention. primaryKey must name a column the object also has, matching its
            // case.
            Hashtable rtnHT = GetORMUpdateSQLHashtable(obj, type, tableName, primaryKey);
            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = SqliteHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }

        /// <summary>
        /// 编辑批量对象到数据库关系型表中
        /// 数据表的主键名字一定要与对象的一致，否则无法对相关记录进行操作
        /// </summary>
        /// <param name="objs"></param>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int BatchUpdateObjects2Realtion(IList<object> objs, Type type, string tableName, string primaryKey)
        {
            // Every object is updated through the same statement, each matched by its own key
            // value in the last parameter slot.
            Hashtable rtnHT = GetORMUpdateSQLHashtable(objs, type, tableName, primaryKey);

            int rtnFlag = -1;
            if (rtnHT != null)
            {
                rtnFlag = SqliteHelperBase.ExcuteSQLByTransAndParams(ConnectionString, rtnHT);
            }
            else
            {
                return -1;
            }
            return rtnFlag;
        }
        #endregion
    }
}
