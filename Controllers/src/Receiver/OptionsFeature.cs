using NetInterfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using LocalResources.Properties;
using Utilities;

namespace Controllers.Receiver
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class LatestOAF {
        
        private LatestOAFRequest latestOAFRequestField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public LatestOAFRequest LatestOAFRequest {
            get {
                return this.latestOAFRequestField;
            }
            set {
                this.latestOAFRequestField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class LatestOAFRequest {
        
        private OAFService oAFServiceField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public OAFService OAFService {
            get {
                return this.oAFServiceField;
            }
            set {
                this.oAFServiceField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class OAFService {
        
        private string machineidField;
        
        private string serialnumberField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string machineid {
            get {
                return this.machineidField;
            }
            set {
                this.machineidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string serialnumber {
            get {
                return this.serialnumberField;
            }
            set {
                this.serialnumberField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class option {
        
        private string idField;
        
        private string nameField;
        
        private string dataField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class OAFRoot {
        
        private string ssidField;
        
        private string oafField;
        
        private string hashField;
        
        private string filenameField;
        
        private option[] optionsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ssid {
            get {
                return this.ssidField;
            }
            set {
                this.ssidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string oaf {
            get {
                return this.oafField;
            }
            set {
                this.oafField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public option[] options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class OAFFile {
        
        private OAFRoot rootField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public OAFRoot root {
            get {
                return this.rootField;
            }
            set {
                this.rootField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class DownloadLatestOAFResponseBODY {
        
        private OAFFile oAFFileField;
        
        private AuthStatus authStatusField;
        
        private OAFReady oAFReadyField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public OAFFile OAFFile {
            get {
                return this.oAFFileField;
            }
            set {
                this.oAFFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AuthStatus AuthStatus {
            get {
                return this.authStatusField;
            }
            set {
                this.authStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OAFReady OAFReady {
            get {
                return this.oAFReadyField;
            }
            set {
                this.oAFReadyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class DownloadLatestOAFRequest {
        
        private OAFService oAFServiceField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public OAFService OAFService {
            get {
                return this.oAFServiceField;
            }
            set {
                this.oAFServiceField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class LatestOAFResponseBODY {
        
        private AuthStatus authStatusField;
        
        private OAFReady oAFReadyField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AuthStatus AuthStatus {
            get {
                return this.authStatusField;
            }
            set {
                this.authStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public OAFReady OAFReady {
            get {
                return this.oAFReadyField;
            }
            set {
                this.oAFReadyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class LatestOAFResponse {
        
        private LatestOAFResponseBODY latestOAFResponseBODYField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public LatestOAFResponseBODY LatestOAFResponseBODY {
            get {
                return this.latestOAFResponseBODYField;
            }
            set {
                this.latestOAFResponseBODYField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LatestOAF1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService", Order=0)]
        public LatestOAF LatestOAF;
        
        public LatestOAF1()
        {
        }
        
        public LatestOAF1(LatestOAF LatestOAF)
        {
            this.LatestOAF = LatestOAF;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LatestOAFResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService", Order=0)]
        public LatestOAFResponse LatestOAFResponse;
        
        public LatestOAFResponse1()
        {
        }

        public LatestOAFResponse1(LatestOAFResponse LatestOAFResponse)
        {
            this.LatestOAFResponse = LatestOAFResponse;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class DownloadLatestOAF {
        
        private DownloadLatestOAFRequest downloadLatestOAFRequestField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DownloadLatestOAFRequest DownloadLatestOAFRequest {
            get {
                return this.downloadLatestOAFRequestField;
            }
            set {
                this.downloadLatestOAFRequestField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "3.0.4506.2152")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/OAFService")]
    public class DownloadLatestOAFResponse {
        
        private DownloadLatestOAFResponseBODY downloadLatestOAFResponseBODYField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DownloadLatestOAFResponseBODY DownloadLatestOAFResponseBODY {
            get {
                return this.downloadLatestOAFResponseBODYField;
            }
            set {
                this.downloadLatestOAFResponseBODYField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class DownloadLatestOAF1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService", Order=0)]
        public DownloadLatestOAF DownloadLatestOAF;

        public DownloadLatestOAF1()
        {
        }
        
        public DownloadLatestOAF1(DownloadLatestOAF DownloadLatestOAF)
        {
            this.DownloadLatestOAF = DownloadLatestOAF;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class DownloadLatestOAFResponse1
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://xml.dravirix.com/schemas/soap/OAFService", Order=0)]
        public DownloadLatestOAFResponse DownloadLatestOAFResponse;
        
        public DownloadLatestOAFResponse1()
        {
        }
        
        public DownloadLatestOAFResponse1(DownloadLatestOAFResponse DownloadLatestOAFResponse)
        {
            this.DownloadLatestOAFResponse = DownloadLatestOAFResponse;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class OAFServiceInterfaceClient : System.ServiceModel.ClientBase<OAFServiceInterface>, OAFServiceInterface
    {
        public OAFServiceInterfaceClient() :
                base(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(Config.Instance.OafUri))
        {
        }
        
        public OAFServiceInterfaceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public OAFServiceInterfaceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public OAFServiceInterfaceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public OAFServiceInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        LatestOAFResponse1 OAFServiceInterface.LatestOAF(LatestOAF1 request)
        {
            return base.Channel.LatestOAF(request);
        }
        
        public LatestOAFResponse LatestOAF(LatestOAF LatestOAF1)
        {
            LatestOAF1 inValue = new LatestOAF1();
            inValue.LatestOAF = LatestOAF1;
            LatestOAFResponse1 retVal = ((OAFServiceInterface)(this)).LatestOAF(inValue);
            return retVal.LatestOAFResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DownloadLatestOAFResponse1 OAFServiceInterface.DownloadLatestOAF(DownloadLatestOAF1 request)
        {
            return base.Channel.DownloadLatestOAF(request);
        }
        
        public DownloadLatestOAFResponse DownloadLatestOAF(DownloadLatestOAF DownloadLatestOAF1)
        {
            DownloadLatestOAF1 inValue = new DownloadLatestOAF1();
            inValue.DownloadLatestOAF = DownloadLatestOAF1;
            DownloadLatestOAFResponse1 retVal = ((OAFServiceInterface)(this)).DownloadLatestOAF(inValue);
            return retVal.DownloadLatestOAFResponse;
        }
    }

    /// <summary>
    /// Loading option results
    /// </summary>
    public class OptionLoadingResult
    {
        /// <summary>
        /// All option count
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Loaded option count
        /// </summary>
        public int Loaded => Count - Errors.Length;

        /// <summary>
        /// Errors 
        /// </summary>
        public string[] Errors { get; set; } = new string[0];
    }

    /// <summary>
    /// Option loading  
    /// </summary>
    public static class OptionUtilities
    {
        private static Regex _r = new Regex(
            @"(.+?)={cur=(.+?),purchased=(.+?),leased=(.+?),date=(.+?)}");

        #region Option xml

        private static readonly Lazy<XDocument> lazy =
           new Lazy<XDocument>(() => XDocument.Load(Path.Combine(
               Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Options.xml")));

        /// <summary>
        /// Option xml document
        /// </summary>
        public static XDocument OptionXml => lazy.Value;
        #endregion

        /// <summary>
        /// Mapping option into options info array
        /// </summary>
        /// <param name="data">Options data</param>
        public static List<OptInfo> MapOption(string data)
        {
            Match m = _r.Match(data);

            List<OptInfo> options = new List<OptInfo>();
            for (; m.Success; m = m.NextMatch())
            {
                int count = 1;
                OptInfo opt = new OptInfo(OptionXml.Root, m.Groups[count++].Value.Trim(),
                    m.Groups[count++].Value.Trim(), m.Groups[count++].Value.Trim(), m.Groups[count++].Value.Trim());
                try
                {
                    string dataValue = m.Groups[count].Value;
                    if (dataValue.Length < 6)
                        dataValue = $"0{dataValue}";
                    opt.Date = (DateTime.TryParseExact(dataValue, "ddMMyy", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out var dat))
                        ? dat.Date.ToString("d")
                        : "---";
                }
                catch (Exception)
                {
                    opt.Date = "---";
                }

                if (!string.IsNullOrEmpty(opt.Description))
                {
                    options.Add(opt);
                }
            }

            return options;
        }

        public static string ParseOaf(string oafFile, string id)
        {
            string data;
            using (FileStream fs = new FileStream(oafFile, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    try
                    {
                        XmlReaderSettings settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null};
                        List<XNode> nodes = XDocument.Load(XmlReader.Create(sr, settings)).Nodes().ToList();
                        XContainer container = (XContainer) nodes[0];

                        var elements = container.Elements().Where(c => c.Name == "id").ToList();
                        if (elements.Count == 1)
                        {
                            if (!string.Equals(elements[0].Value, id, StringComparison.CurrentCultureIgnoreCase) &&
                                !elements[0].Value.StartsWith("Universal"))
                            {
                                throw new DravirixNetException(Resources.InconsistentIdString);
                            }
                        }

                        var dataElement = container.Elements().Where(c => c.Name == "oaf").ToList();
                        if (dataElement.Count() != 1)
                        {
                            throw new DravirixNetException(Resources.InconsistentIdString);
                        }

                        string opts = dataElement.ToList()[0].Value;

                        var hash = container.Elements().Where(c => c.Name == "hash").ToList();
                        if (hash.Count() != 1)
                        {
                            throw new DravirixNetException(Resources.UnsupportedFormatString);
                        }

                        string checkSumXml = hash[0].Value;
                        string checkSum = CRC8_SHA1.CalculateSHA1(opts, Encoding.UTF8);
                        if (checkSumXml.ToUpper() != checkSum.ToUpper())
                        {
                            throw new DravirixNetException(Resources.WrongCheckSumString);
                        }

                        data = opts;
                    }
                    catch (DravirixNetException)
                    {                        
                        throw;
                    }
                    catch (Exception)
                    {
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                        data = sr.ReadToEnd();
                    }
                }
            }

            return data;
        }

        public static List<string> OptionsToList(string options)
        {
            StringReader sr = new StringReader(options);
            List<string> optList = new List<string>();
            while (sr.Peek() > 0)
            {
                string opt = sr.ReadLine();
                if (!string.IsNullOrEmpty(opt))
                {
                    optList.Add(opt);
                }
            }

            return optList;
        }

        public static bool CheckFw(string fwVersion)
        {
            Regex r = new Regex(@"(\d)\.(\d).");
            Match m = r.Match(fwVersion);
            if (!m.Success || m.Groups.Count < 3)
                return false;
            if (!int.TryParse(m.Groups[1].Value, out var val) || val < 3)
            {
                return false;
            }

            return val > 3 || int.TryParse(m.Groups[2].Value, out val) && val >= 4;
        }

        public static async Task<bool> CheckOptions(OAFServiceInterfaceClient oafServiceClient, string id,
            string serial)
        {
            OAFService oafService = new OAFService {machineid = id, serialnumber = serial};
            LatestOAFResponse checkOptionsResponce = null;

            using (CancellationTokenSource cancel = new CancellationTokenSource(30000))
            {
                try
                {
                    await Task.Run(
                        () => { checkOptionsResponce = oafServiceClient.LatestOAF(new LatestOAF {LatestOAFRequest = new LatestOAFRequest {OAFService = oafService}}); },
                        cancel.Token);
                }
                catch (TaskCanceledException)
                {
                    throw new DravirixNetException(Resources.OperationTimeoutString);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                    throw new DravirixNetException(e.Message.Trim());
                }
            }

            return checkOptionsResponce != null && checkOptionsResponce.LatestOAFResponseBODY.OAFReady == OAFReady.yes;
        }

        public static async Task<option[]> DownloadOptions(OAFServiceInterfaceClient oafServiceClient, string id,
            string serial, TimeSpan timeout)
        {
            DownloadLatestOAFResponse downloadOptionsResponce =
                oafServiceClient.DownloadLatestOAF(new DownloadLatestOAF
                {
                    DownloadLatestOAFRequest = new DownloadLatestOAFRequest
                    {
                        OAFService = new OAFService {machineid = id, serialnumber = serial}
                    }
                });
            using (CancellationTokenSource cancel = new CancellationTokenSource(timeout))
            {
                try
                {
                    var res = await Task.Run(
                                  () => downloadOptionsResponce.DownloadLatestOAFResponseBODY.OAFFile.root.options,
                                  cancel.Token) ??
                              throw new DravirixNetException(downloadOptionsResponce.DownloadLatestOAFResponseBODY.AuthStatus.ToString());
                    return res;
                }
                catch (TaskCanceledException e)
                {
                    Logger.TraceError(e);
                    throw new DravirixNetException(Resources.OperationTimeoutString);
                }
                catch (Exception e)
                {
                    Logger.TraceError(e);
                    throw new DravirixNetException(e.Message.Trim());
                }
            }
        }
    }
}
