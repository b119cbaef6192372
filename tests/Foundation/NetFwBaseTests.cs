using System.Linq;
using System.Xml.Linq;
using NetFwBase;
using Xunit;

namespace Tests.Foundation
{
    public class NetFwBaseTests
    {
        // First child: replace rules; second: the parameters.
        private const string FwBase = @"<Fw><Rules>
  <ReplaceParameter Name='ant' SearchString='X'><Parameter Name='L2'/><Parameter Name='L1'/></ReplaceParameter>
  <ReplacePath Name='ports' SearchString='P'><Path Name='B' ReplaceString='B'/><Path Name='A' ReplaceString='A'/></ReplacePath>
</Rules><Params><Path Name='par'>
  <Path Name='ser' ReplaceRule='ports'><Parameter Name='/par/ser/P/rate' PathName='rate'><Type>int</Type></Parameter></Path>
  <Parameter Name='/par/X/gain' PathName='X' ReplaceRule='ant'><Access Read='true' Write='false'/></Parameter>
  <Parameter Name='/par/10' PathName='10'/><Parameter Name='/par/2' PathName='2'/>
  <Path Name='dev'><Parameter Name='/par/dev/z' PathName='z'/><Parameter Name='/par/dev/y' PathName='y'/></Path>
</Path></Params></Fw>";

        /// <summary>
        /// Tree items are either FwPath or FwParameter; anything else fails the cast.
        /// </summary>
        private static string Title(object o) => o is FwPath p ? p.Title : ((FwParameter)o).Title;

        [Fact]
        public void FullTreeExpandsRulesAndSortsItems()
        {
            // The Params root holds one path, "par".
            var par = (FwPath)new FwBaseBuilder(XDocument.Parse(FwBase)).FullTree.Items.Single();

            // Numeric names sort by value ("2" before "10"), then names alphabetically. Rule
            // expansions are sorted too, though the XML lists B before A and L2 before L1. "ser"
            // and "X" give way to their expansions.
            Assert.Equal(new[] { "2", "10", "A", "B", "dev", "L1", "L2" }, par.Items.Select(Title));
            var rate = (FwParameter)((FwPath)par.Items[2]).Items.Single();
            // The rule's SearchString "P" in the name is replaced by the path's ReplaceString.
            Assert.Equal("/par/ser/A/rate", rate.Name);
            Assert.Equal("int", rate.Type);
            Assert.Equal("/par/ser/B/rate", ((FwParameter)((FwPath)par.Items[3]).Items.Single()).Name);
            // Items[5] is "L1": "X" is replaced by the rule parameter's Name, and the Access
            // attributes go to each expansion.
            var gain = (FwParameter)par.Items[5];
            Assert.Equal("/par/L1/gain", gain.Name);
            Assert.True(gain.AccessRead);
            Assert.False(gain.AccessWrite);
            // "dev" is in Constants.NotSortParams: XML order kept.
            Assert.Equal(new[] { "z", "y" }, ((FwPath)par.Items[4]).Items.Select(Title));
        }

        [Fact]
        public void MarkupGivesCategoriesGroupsAndItems()
        {
            var root = XDocument.Parse(@"<Markup><Category Name='Receiver' ResetExclude='alpha beta'><Category Name='Ports'>
  <Group Name='Serial' Path='/par/ser' GetRecursively='true'>
    <GroupItem Path='/par/ser/A/rate' Label='Rate' Column='1' IsList='true'/>
    <DependentItem Path='/par/ser/B/rate' MainItem='/par/ser/A/rate'><ValueMap Main='on' Value='9600' Confirmation='true'/></DependentItem>
    <ConditionItem Path='/par/L1/gain' MainItem='/par/L2/gain' Condition='notequal' Level='Block'/>
  </Group></Category></Category></Markup>").Root;

            var cat = (Category)new XmlMarkupReader(root).GetCategories().Single();
            // With no Panel attribute, a category gets "DefaultPanel".
            Assert.Equal(("Receiver", "DefaultPanel"), (cat.Name, cat.Panel));
            // ResetExclude is split at spaces.
            Assert.Equal(new[] { "alpha", "beta" }, cat.ResetExclude);
            var group = (Group)((Category)cat.Items.Single()).Items.Single();
            // A group without Panel or Handler gets DefaultGroup and DefaultHandler.
            Assert.Equal(("DefaultGroup", "DefaultHandler", true), (group.Panel, group.Handler, group.GetRecursively));

            var item = (GroupItem)group.Items[0];
            // Column and Row stay text. Row is not given and reads "0".
            Assert.Equal(("/par/ser/A/rate", "Rate", "1", "0", true), (item.Path, item.Label, item.Column, item.Row, item.IsList));
            var dep = (DependentItem)group.Items[1];
            Assert.Equal("/par/ser/A/rate", dep.MainItem);
            var map = dep.ValueMap.Single();
            // ValueMap's Main attribute gives MainValue, and Value gives DependValue.
            Assert.Equal(("on", "9600", true), (map.MainValue, map.DependValue, map.Confirmation));
            var cond = (ConditionItem)group.Items[2];
            // With no value given, MainValue is two quote characters, not an empty string.
            Assert.Equal((Condition.NotEqual, ConditionLevel.Block, "\"\""), (cond.Condition, cond.Level, cond.MainValue));
        }
    }
}
