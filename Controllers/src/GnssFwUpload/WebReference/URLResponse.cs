namespace GnssFwUpload.WebReference {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18408")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://xml.dravirix.com/schemas/soap/FirmwareService")]
    public partial class URLResponse {
        
        private URLResponseBODY uRLResponseBODYField;
        
        /// <remarks/>
        public URLResponseBODY URLResponseBODY {
            get {
                return this.uRLResponseBODYField;
            }
            set {
                this.uRLResponseBODYField = value;
            }
        }
    }
}
