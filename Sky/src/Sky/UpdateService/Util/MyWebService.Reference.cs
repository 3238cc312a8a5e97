namespace Sky.UpdateService.Util {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MyWebServiceSoap", Namespace="http://updatewebservice.example/")]
    public partial class MyWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetXServiceOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        public event GetXServiceCompletedEventHandler GetXServiceCompleted;
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }


        string _urlNewVersion = "";
        public string UrlNewVersion
        {
            get
            {
                return _urlNewVersion;
            }
        }
 

        public MyWebService() {
        }

        public MyWebService(string url)
        {
            this.Url = url;
            if ((this.IsLocalFileSystemWebService(this.Url) == true))
            {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                this.useDefaultCredentialsSetExplicitly = true;
            }

        }

        /// <summary>
        /// 重新获取服务器上的网址链接和版本信息
        /// </summary>
        public void Reflesh()
        {

            string path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "Info.txt");
            try
            {
                _urlNewVersion = this.GetXService("URI_GET_VERSION", "").ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("请求URI_GET_VERSION失败：" + ex.ToString());
            }
            string temp = "";
           string[] list= new string[3];
            try
            {
                temp = this.GetXService("URI_START_NEWS", "").ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("请求URI_START_NEWS失败：" + ex.ToString());
                return;
            }
            list[0] = "URI_START_NEWS " + temp;
            temp = "";
            try
            {
                temp = this.GetXService("URI_HELP_ONLINE", "").ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("请求URI_HELP_ONLINE失败：" + ex.ToString());
                return;
            }
            list[1] = "URI_HELP_ONLINE " + temp;
            temp = "";
            try
            {
                temp = this.GetXService("URI_REGIST_ONLINE", "").ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("请求URI_REGIST_ONLINE失败：" + ex.ToString());
                return;
            }
            list[2] = "URI_REGIST_ONLINE " + temp;
            System.IO.File.WriteAllLines(path,list, System.Text.Encoding.UTF8);
			
        }
        

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://updatewebservice.example/GetXService", RequestNamespace="http://updatewebservice.example/", ResponseNamespace="http://updatewebservice.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public object GetXService(string name, string args) {
            return ((string)(this.Invoke("GetXService", new object[] {
                        name,
                        args})[0]));
        }

        private bool IsLocalFileSystemWebService(string url) 
        {
            if (url == null || url == string.Empty)
            {
                return false;
            }

            System.Uri urlUri = new System.Uri(url);
            if((urlUri.Port >= 1024 && String.Compare(urlUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }
            return false;
        }

        /// <remarks/>
        public void GetXServiceAsync(string name, string args) {
           GetXServiceAsync(name, args, null);
        }
        
        /// <remarks/>
        public void GetXServiceAsync(string name, string args, object userState) {
            if ((this.GetXServiceOperationCompleted == null)) {
                this.GetXServiceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetXServiceOperationCompleted);
            }
            try
            {
                this.InvokeAsync("GetXService", new object[] {
                        name,
                        args}, this.GetXServiceOperationCompleted, userState);
            }
            catch
            {
            }
        }
        
        private void OnGetXServiceOperationCompleted(object arg) {
            if ((this.GetXServiceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetXServiceCompleted(this, new GetXServiceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }


    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetXServiceCompletedEventHandler(object sender, GetXServiceCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetXServiceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetXServiceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
