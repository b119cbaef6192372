using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Xml.Serialization;

namespace FwService
{
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void GetUpdateInfoCompletedEventHandler(object sender, GetUpdateInfoCompletedEventArgs e);

    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    public delegate void DownloadUpdateInfoCompletedEventHandler(object sender, DownloadUpdateInfoCompletedEventArgs e);

    [SerializableAttribute]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public enum mode {
        common,
        release,
        prerelease,
        testing,
        development,
    }

    [SerializableAttribute]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public enum IsActive {
        yes,
        no,
    }

    [SerializableAttribute]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public enum ApplicationStatus {
        newversion,
        noupdate,
        unknownapplication,
    }

    [SerializableAttribute]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public enum InstallerType {
        full,
        patch,
    }

    [SerializableAttribute]
    [GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.dravirix.com/schemas/soap/UpdateService")]
    public enum AuthStatus {
        successful,
        invalid_machine_id,
        access_is_denied,
    }
}
