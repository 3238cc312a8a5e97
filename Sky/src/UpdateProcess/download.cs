/*
 * Helpers for the update process: unpacking a zip package, checking whether a file is locked, and
 * comparing version strings. It also parses a simple JSON array into a DataTable, checks a version
 * URL and backs up a database file named in an App.config. Each method stands alone and none
 * shares state with another, apart from the shared MyFormatUrl instance. Most failures are caught
 * and written to log.txt through Log.WriteToLog, and the method returns false or simply stops.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Windows;
using System.Text.RegularExpressions;
using Sky.UpdateService.Util;
using ICSharpCode.SharpZipLib.Zip;

namespace UpdateProcess
{
	public class Download
	{
		/// <summary>
		/// 解压缩文件，文件保留写入时的时间
		/// </summary>
		public bool Extract(string zipFileName, string directory)
		{
			// Every extracted file gets the current time as its write time, not the time stored in
			// the archive.
			return Extract(zipFileName, directory, DateTime.Now);
		}

		/// <summary>
		/// 解压缩文件
		/// </summary>
		/// <param name="zipFileName">待解压的文件名</param>
		/// <param name="directory">解压后的保存路径</param>
		/// <returns></returns>
		public bool Extract(string zipFileName, string directory, DateTime ModityTime)
		{
			bool torf = true;
			//判断解压到的路径是否已经存在，如果不存在，要创建一个新文件夹
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			//如果最后一个字符为\，则表示为目录，否则为文件夹。要统一处理
			string savePath = directory.EndsWith(@"\") ? directory : directory + @"\";
			// The trailing separator added above matters here: it stops a sibling folder such as
			// "C:\out2" from passing the prefix test against "C:\out\".
			string basePath = Path.GetFullPath(savePath);
			ZipInputStream s = null;
			FileStream streamWriter = null;
			try
			{
				ZipEntry entry;
				//SharpZipLib类的方法，访问压缩文件
				s = new ZipInputStream(File.OpenRead(zipFileName));
				//获得压缩包中的每一个ZipEntry对象（文件资源）
				while ((entry = s.GetNextEntry()) != null)
				{
					string pathName = Path.GetDirectoryName(entry.Name), 
                        fileName = Path.GetFileName(entry.Name);
                    // Entry paths are resolved against the target folder, so an entry such as
                    // "..\x.dll" ends up outside it and is rejected below.
                    string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.Name));
                    if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        // The throw reaches the catch, so extraction stops at this entry and
                        // returns false; files already written stay on disk.
                        throw new InvalidDataException("压缩包中的文件路径超出解压目录：" + entry.Name);
                    }
                    // Creates the entry's parent folders, since archives need not list folders as
                    // separate entries.
                    if (pathName != string.Empty)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    }
                    // An empty file name marks a folder entry, which has no data to write.
                    if (fileName != string.Empty)
                    {
                        streamWriter = File.Create(targetPath);
                            int size = 2048;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                // After GetNextEntry, Read returns only the current entry's bytes
                                // and gives 0 at that entry's end.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            streamWriter.Close();
                      
                    }
					// Applied to every entry, after its file has been written and closed.
					File.SetLastWriteTime(targetPath, ModityTime);
				}
				s.Close();
			}
			catch (Exception ex)
			{
				torf = false;
				//捕获解压文件异常
				//向文件名为Log.txt中写入监控信息
				try
				{
					Log.WriteToLog(string.Format("文件{0}解压缩失败，异常原因：{1}", zipFileName, ex.Message));
				}
				catch
				{
				}
			}
			finally
			{
				// Covers an entry left open when an exception interrupts the copy loop.
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				if (s != null)
				{
					s.Close();
				}
			}
			return torf;
		}

		/// <summary>
		/// 文件在是否被占用状态
		/// </summary>
		/// <param name="fileName">fileName:待判断的文件名 </param>
		/// <returns></returns>
		public bool IsFileInUse(string fileName)
		{
			// Starts as true so that any failure to open, not only a sharing lock, is reported as
			// in use.
			bool inUse = true;

			//如果文件不存在了，就返回false
			if (!File.Exists(fileName))
			{
				return false;
			}

			FileStream fs = null;
			try
			{
				//只用读的方式打开，保证对原文件的最小操作
				//若失败说明被锁定，反之则没有被锁定
				fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
				// Reached only if an exclusive open succeeded, so no other handle had the file
				// open.
				inUse = false;
			}
			catch
			{ }
			finally
			{
				if (fs != null)
					fs.Close();
			}
			return inUse;//true表示正在使用,false没有使用 
		}

		#region Json转成Datable

		/// <summary>
		/// Json转DataTable
		/// </summary>
		/// <param name="strJson">得到的json</param>
		/// <returns>dt</returns>
		public DataTable JsonToDataTable(string strJson)
		{

			//取出表名   
			Regex rg = new Regex(@"(?<={)[^:]+(?=:\[)", RegexOptions.IgnoreCase);
			// Table name is the text between "{" and ":[" with any quotes kept; without a match it
			// is empty.
			string strName = rg.Match(strJson).Value;
			DataTable tb = null;
            strJson = strJson.Substring(strJson.IndexOf("[") + 1);   //  FileInfo": [ {"Name":"3.0.18.1","AutoUpdateTime":"2015-1-10 12:00:00","Source":"请修改未按要求申报的申报表，并重新申报"}
            strJson = strJson.Substring(0, strJson.IndexOf("]"));   // "Name":"3.0.18.1","AutoUpdateTime":"2015-1-10 12:00:00","Source":"请修改未按要求申报的申报表，并重新申报"

			//取出一个表中的所有键值   
            Regex rg1 = new Regex(@"(?<={)[^}]+(?=})"); //   "Name":"3.0.18.1","AutoUpdateTime":"2015-1-10 12:00:00","Source":"请修改未按要求申报的申报表，并重新申报"
			MatchCollection mc = rg1.Matches(strJson);   //"Name":"3.0.18.1","AutoUpdateTime":"2015-1-10 12:00:00","Source":"请修改未按要求申报的申报表，并重新申报"
			for (int i = 0; i < mc.Count; i++)
			{
                string[] str = mc[i].Value.Split(new char[] { ',' }); // {"Name":"3.0.17.1","AutoUpdateTime":"2015-1-10 46:00:00","Source":"请修改未按要求申报的申报表，并重新申报**"}
				//创建表结构   
				if (tb == null)
				{
					tb = new DataTable();
					tb.TableName = strName;
					foreach (string str1 in str)
					{
						DataColumn dc = new DataColumn();
						string[] cl = str1.Split(new char[] { ':' });   //  {"Name":"3.0.17.1
						dc.ColumnName = cl[0].Replace("\"", "");
						tb.Columns.Add(dc);
					}
					tb.AcceptChanges();
				}

				//增加内容   
				DataRow dr = tb.NewRow();
				for (int j = 0; j < str.Length; j++)
				{

                    if (str[j].Split(new char[] { ':' }).Length > 2)
                    {
                        int index = str[j].ToString().Split(new char[] { ':' })[0].Length;
                        // Full-width comma and colon are turned into ASCII only after splitting,
                        // which lets values carry them without breaking the field split; quotes
                        // are stripped.
                        dr[j] = str[j].ToString().Substring(index + 1).Replace("，", ",").Replace("：", ":").Replace("\"", "");
                       
                    }
                    else
                    {
                        dr[j] = str[j].Split(new char[] { ':' })[1].Trim().Replace("，", ",").Replace("：", ":").Replace("\"", "");
                    }
                }
				tb.Rows.Add(dr);
				tb.AcceptChanges();
			}
			// Input with no braced object gives null, not an empty table.
			return tb;
		}

		#endregion

		#region 比较版本，升级包版本必须大于当前版本
		/// <summary>
		/// 比较版本大小（均必须是数字版本号）
		/// </summary>
		/// <param name="newVersion"></param>
		/// <param name="oldVersion"></param>
		/// <returns>true为可以下载 false为位置版本</returns>
		public bool BDVersion(string newVersion, string oldVersion)
		{
			// Returns true when newVersion is lower than or equal to oldVersion, part by part.
			// "1.2.0" against "1.3.0" gives true at the second part, "2.0" against "1.9" gives
			// false, and equal versions give true.
			string[] version = newVersion.Split('.');
			string[] old = oldVersion.Split('.');
			// Versions with a different number of parts, such as "1.2" and "1.2.0", always give
			// false.
			if (version.Length != old.Length)
			{
				return false;
			}

			for (int i = 0; i < version.Length; i++)
			{
			    // Leading zeros are stripped and an all-zero part becomes "0" before conversion; a
			    // part that is not a number makes Convert.ToInt32 throw, and the exception is not
			    // caught here.
			    if (Convert.ToInt32(version[i].TrimStart('0') == "" ? "0" : version[i].TrimStart('0')) > Convert.ToInt32(old[i].TrimStart('0') == "" ? "0" : old[i].TrimStart('0')))
			    {
					return false;
				}
                if (Convert.ToInt32(version[i].TrimStart('0') == "" ? "0" : version[i].TrimStart('0')) < Convert.ToInt32(old[i].TrimStart('0') == "" ? "0" : old[i].TrimStart('0')))
                {
					return true;
				}
			}
			return true;
		}
		#endregion

		#region 验证版本号
		/// <summary>
		/// 验证文件版本
		/// </summary>
		/// <returns></returns>
		public bool ValidateVersion(string url)
		{
			// Works like ExeHandler.ValidateVersion, but takes the URL as a parameter and keeps
			// the address in a local, so the result only reports whether the reply's first line
			// was non-empty.
			string DownLoadUrl = string.Empty;
			try
			{
				//这里设定了一个5秒的超时验证,这是一个较为安全的值
				System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(MyFormatUrl.Obj.FormatUriStr(url));
				request.Timeout = 5000;
				System.Net.HttpWebResponse rep = (System.Net.HttpWebResponse)request.GetResponse();
				StreamReader sr = new StreamReader(rep.GetResponseStream(), System.Text.Encoding.UTF8);
				DownLoadUrl = sr.ReadLine();
				rep.Close();
			}
			catch (Exception)
			{

			}
			return !string.IsNullOrEmpty(DownLoadUrl);
		}
		#endregion

		/// <summary>
		/// 备份TaxMaster数据库文件
		/// </summary>
		public void BackUpTaxMasterDB(string pathOld)
		{
			try
			{
			    // Every path is built under pathOld: the config file to read and the BackDB folder
			    // that receives the backup.
			    string oldAppconfig = pathOld +@"\App.config";
			    string backdbs = pathOld + @"\BackDB";
                if (!File.Exists(oldAppconfig))
                {
                    return;
                }
                System.Xml.XmlDocument doc_old2 = new System.Xml.XmlDocument();
				doc_old2.Load(oldAppconfig);
                // The leading "//" makes the second query search the whole document, not just the
                // appSettings node; a missing appSettings node makes the first call return null
                // and the exception is logged.
                System.Xml.XmlElement node_old2 = (System.Xml.XmlElement)doc_old2.SelectSingleNode("//appSettings").SelectSingleNode(@"//add[@key='GlobalConnectionString']");
                if (node_old2 == null)
                {
                    return;
                }
				string dbPath_old = node_old2.GetAttribute("value");
				// Case-sensitive: only a connection value containing lowercase "taxmaster" is
				// backed up.
				if (!dbPath_old.Contains("taxmaster"))
                {
                    return;
                }

				string dbName = "taxmaster" +"_"+ DateTime.Now.ToString("yyyyMMdd")+".db";
				// The whole setting value is used directly as the database file path.
				if (File.Exists(dbPath_old))
				{
                    if (!Directory.Exists(backdbs+@"\"+DateTime.Now.ToString("yyyyMMdd")))
					{
                        Directory.CreateDirectory(backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd"));
					}
                    if (File.Exists(backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd")+@"\" + dbName))
                    {
                        File.Delete(backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd") + @"\" + dbName);
                    }
                    // The copy goes into a per-day staging folder, so the zip step below picks up
                    // just this file.
                    File.Copy(dbPath_old, backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd") + @"\" + dbName, false); 
					if (File.Exists(backdbs+@"\"+dbName+".ZIP"))
					{
						File.Delete(backdbs+@"\"+dbName+".ZIP");
					}
                    FastZip g = new FastZip();
                    g.Password = "";
                   g.CreateEmptyDirectories = false;
                   // Produces BackDB\taxmaster_<day>.db.ZIP from the staging folder without
                   // recursion; dbName serves as the file filter.
                   g.CreateZip(backdbs + @"\" + dbName + ".ZIP", backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd"), false, dbName);
                   // Removes the staging folder and its copy, leaving only the zip.
                   Directory.Delete(backdbs + @"\" + DateTime.Now.ToString("yyyyMMdd"), true);
				}
			}
			catch(Exception ex)
			{
                // Any failure, including a locked database file or bad XML, is only logged; the
                // update carries on without a backup.
                Log.WriteToLog("备份数据库taxmaster失败：" + ex.Message);
			}
		} 

	}
}
