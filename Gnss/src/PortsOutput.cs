/*
 * Collects the message sets available for port output: a base correction set built for each
 * SetType, custom sets, and five predefined sets identified by path.
 */
using System.Collections.Generic;
using NetInterfaces;
using Gnss.Messages;
using System.Linq;
using Utilities;
using System;

namespace Gnss
{
    public class PortsOutput
    {
        public PortsOutput()
        {
            // SetType.None is skipped, and a set whose Name comes out empty is left out, so the
            // list can hold fewer sets than there are types.
            foreach (var m in (System.Enum.GetValues(typeof(SetType)) as IEnumerable<SetType>)
                .Where(t => t != SetType.None).ToList()
                .Select(type => new BaseCorrectionsSet(type))
                .Where(set => !string.IsNullOrEmpty(set.Name))
                )
                BaseCorrectionSets.Add(m);
        }

        public List<BaseCorrectionsSet> BaseCorrectionSets { get;private set; } =
            new List<BaseCorrectionsSet>();

        public SmartCollection<CustomMessageSet> CustomSets { get; private set; } = new SmartCollection<CustomMessageSet>();

        public List<PredifinedMessageSet> PredifSets { get; private set; } = new List<PredifinedMessageSet>
        {
            new PredifinedMessageSet("/msg/def"),
            new PredifinedMessageSet("/msg/rtk/telneren/min"),
            new PredifinedMessageSet("/msg/rtk/telneren/max"),
            new PredifinedMessageSet("/msg/usr/0"),
            new PredifinedMessageSet("/msg/usr/1")
        };

    }
}
