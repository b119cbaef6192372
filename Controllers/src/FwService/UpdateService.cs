using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace FwService
{
    // Client side of the update web service: only the parts WebFwUpdater uses. The address is the
    // FwUri setting of Controllers.Config.
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [DebuggerStepThroughAttribute]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="UpdateServiceBinding", Namespace="http://wsdl.dravirix.com/UpdateService")]
    public partial class UpdateService : SoapHttpClientProtocol {

        public UpdateService() {
            this.Url = Controllers.Config.Instance.FwUri;
        }

        [SoapDocumentMethodAttribute("http://wsdl.dravirix.com/UpdateService/GetUpdateInfo", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("UpdateInfoResponse", Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
        public UpdateInfoResponse GetUpdateInfo([XmlElementAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")] UpdateInfoRequest UpdateInfoRequest) {
            object[] results = this.Invoke("GetUpdateInfo", new object[] {
                        UpdateInfoRequest});
            return ((UpdateInfoResponse)(results[0]));
        }
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoRequest {
        public UpdateInfoRequestBODY UpdateInfoRequestBODY;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoRequestBODY {
        [XmlElementAttribute("UpdateInfoRequestPart")]
        public UpdateInfoRequestPart[] UpdateInfoRequestPart;
        public Credential Credential;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoRequestPart {
        public string UUID;
        public Version Version;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class Version {
        public uint Major;
        public uint Minor;
        public uint Maintanence;
        public uint Build;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class Credential {
        public string machineid;
        public mode mode;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoResponse {
        public UpdateInfoResponseBODY UpdateInfoResponseBODY;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoResponseBODY {
        [XmlElementAttribute("UpdateInfoResponsePart")]
        public UpdateInfoResponsePart[] UpdateInfoResponsePart;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class UpdateInfoResponsePart {
        public Application Application;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class Application {
        [XmlElementAttribute("ApplicationPart")]
        public ApplicationPart[] ApplicationPart;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class ApplicationPart {
        public Version Version;
        public string ShortComment;
        [XmlElementAttribute("ApplicationPartFile")]
        public ApplicationPartFile[] ApplicationPartFile;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public partial class ApplicationPartFile {
        public string DownloadUrl;
        public string PublicFilePath;
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public partial class GetUpdateInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal GetUpdateInfoCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public partial class DownloadUpdateInfoCompletedEventArgs : AsyncCompletedEventArgs {
        internal DownloadUpdateInfoCompletedEventArgs(Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
        }
    }
}
