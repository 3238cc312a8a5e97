/*
 * Rewrites a URL template before it is requested. Escape sequences become URL characters, [key]
 * placeholders are filled from a shared parameter table, and full-width parentheses become ASCII
 * ones. Obj is the single instance the version checks use, so parameters added through it apply to
 * every later FormatUriStr call.
 */
using System;
using System.Collections;

namespace Sky.UpdateService.Util
{
    /// <summary>
    /// 将包含特殊字符的URL链接进行转化
    /// </summary>
    public class MyFormatUrl
    {
        public static MyFormatUrl Obj
        {
            get { return MyFormatUrl._obj; }
            private set { MyFormatUrl._obj = value; }
        }

        public MyFormatUrl()
        {
        }

        private static MyFormatUrl _obj = new MyFormatUrl();

        private System.Collections.Hashtable _params = new Hashtable();
        private Hashtable Params
        {
            get { return this._params; }
        }

        public void AddParam(string key, string value)
        {
            // Adding an existing key overwrites its value instead of throwing.
            if (this.Params.ContainsKey(key))
                this.Params[key] = value;
            else
                this.Params.Add(key, value);
        }

        public string FormatUriStr(string str)
        {
            string resault = "";
            // "#AND#" must be replaced before the lone "#", or it would turn into "'AND'". Example
            // with id=5: "a?x=[id]#AND#y=#v#" becomes "a?x=5&y='v'".
            resault = str.Replace("#AND#", "&").Replace("#", "'");
            ReplaceVariableValue(ref resault);
            // Runs after substitution, so parentheses inside parameter values are converted as
            // well.
            resault = resault.Replace("（", "(").Replace("）", ")");

            return resault;
        }

        private void ReplaceVariableValue(ref string str)
        {
            string key = "";
            string value = "";

            int startIndex = str.IndexOf("[");
            // Math.Max keeps the search start valid when there is no "[" (IndexOf gives -1).
            int endIndex = str.IndexOf("]", Math.Max(startIndex, 0));

            // No complete "[...]" left ends the recursion.
            if (startIndex < 0 || endIndex < 0 || startIndex > endIndex)
                return;

            key = str.Substring(startIndex + 1, endIndex - startIndex - 1);
            // A key that is not in the table is replaced by an empty string.
            if (Params.ContainsKey(key))
                value = Params[key].ToString();

            // Replace removes every occurrence of this placeholder at once, and the recursive call
            // then looks for the next one.
            str = str.Replace("[" + key + "]", value);

            ReplaceVariableValue(ref str);
        }


        /// <summary>
        /// Lists parameters as "key=value;" pairs in Hashtable order, which is not guaranteed to
        /// match insertion order.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach (string key in Params.Keys)
            {
                str += string.Format("{0}={1};", key, Params[key]);
            }
            return str;
        }
    }
}
