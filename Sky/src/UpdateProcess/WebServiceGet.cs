/*
 * Calls a WSDL-described web service method chosen at run time. It downloads the WSDL, turns it
 * into proxy source with ServiceDescriptionImporter and CodeDOM, and compiles that in memory. It
 * then creates the proxy and invokes the named method by reflection. Every call repeats the
 * download and compilation; nothing is cached.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Services.Description;
using Microsoft.CSharp;

namespace UpdateProcess
{
    /// <summary>
    /// 动态调用WebService
    /// </summary>
    public class WebServiceGet
    {
        /// <summary>
        /// 调用url处WebService的方法methodName，返回其结果
        /// </summary>
        public static object InvokeWebService(string url, string methodName, object[] args)
        {
            ServiceDescription description;
            using (WebClient client = new WebClient())
            using (Stream stream = client.OpenRead(url + "?WSDL"))
            {
                description = ServiceDescription.Read(stream);
            }
            ServiceDescriptionImporter importer = new ServiceDescriptionImporter();
            // Empty application name and base URL; the proxy's Url is set explicitly below.
            importer.AddServiceDescription(description, "", "");
            CodeNamespace codeNamespace = new CodeNamespace("UpdateProcess.WebServiceProxy");
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(codeNamespace);
            importer.Import(codeNamespace, unit);

            // The generated proxy code uses types from these assemblies.
            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll" });
            parameters.GenerateInMemory = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromDom(parameters, unit);
            // Only the first compiler error's text goes into the exception.
            if (results.Errors.HasErrors)
            {
                throw new Exception("WebService代理编译失败：" + results.Errors[0].ErrorText);
            }
            // Only the first service in the WSDL is used. Passing true makes GetType throw, rather
            // than return null, when the class is missing.
            Type type = results.CompiledAssembly.GetType(codeNamespace.Name + "." + description.Services[0].Name, true);
            object proxy = Activator.CreateInstance(type);
            // Points the proxy at url itself, without the ?WSDL suffix.
            type.GetProperty("Url").SetValue(proxy, url, null);
            // The method is looked up by name only. If no public method has that name, GetMethod
            // returns null and Invoke throws NullReferenceException. Exceptions from the service
            // call arrive wrapped in TargetInvocationException.
            MethodInfo method = type.GetMethod(methodName);
            return method.Invoke(proxy, args);
        }
    }
}
