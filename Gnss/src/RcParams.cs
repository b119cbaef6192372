/*
 * Groups the five RC setup sections and an identifier into one editable settings object whose
 * properties carry Db and XmlField attributes.
 */
using NetInterfaces;
using Utilities;

namespace Gnss
{
    /// <summary>
    /// RC_SETUP para,ms l structure
    /// </summary>
    public class RcParams : EditedSettings
    {
        private RcSettings _rcSettings;
        private RcUserSettings _rcUserSettings;
        private RcSiteConfiguration _rcSiteConfiguration;
        private RcSettingsBaseRover _rcSettingsBaseRover;
        private RcOtherSettings _rcOtherSettings;

        /// <summary>
        /// The identifier carries Db but not XmlField, unlike the five sections.
        /// </summary>
        [Db]
        public UUID uuid { get { return _uuid; } set { _uuid = value; } }
        [Db, XmlField]
        public RcSettings RcSettings { get { return _rcSettings; } set { _rcSettings = value; } }
        [Db, XmlField]
        public RcUserSettings RcUserSettings { get { return _rcUserSettings; } set { _rcUserSettings = value; } }
        [Db, XmlField]
        public RcSiteConfiguration RcSiteConfiguration { get { return _rcSiteConfiguration; } set { _rcSiteConfiguration = value; } }
        [Db, XmlField]
        public RcSettingsBaseRover RcSettingsBaseRover { get { return _rcSettingsBaseRover; } set { _rcSettingsBaseRover = value; } }
        [Db, XmlField]
        public RcOtherSettings RcOtherSettings { get { return _rcOtherSettings; } set { _rcOtherSettings = value; } }

        /// <summary>
        /// Field initializers run at construction, so each new instance gets its own random UUID
        /// even though this line follows the properties.
        /// </summary>
        private UUID _uuid = UUID.Random();

    }
}
