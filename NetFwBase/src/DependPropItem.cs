/*
 * Builds the list form of dependent value maps. DependPropItem carries one DependProperty per
 * named property, and each of them converts flat MapValue records from markup into ListMapValue
 * records by splitting their comma-separated text.
 */
using System.Collections.Generic;
using System.Linq;

namespace NetFwBase
{
    public class DependPropItem: DependentItem
    {
        public List<DependProperty> DependProps { get; private set; }

        public DependPropItem(GroupItem groupItem, List<DependProperty> dependProps) : base(groupItem)
        {
            DependProps = dependProps;
        }
    }


    public class DependProperty
    {
        public string Name { get; set; }

        public List<ListMapValue> ValueMaps { get; set; }

        /// <summary>
        /// Splits on commas without trimming, so MainValue "a,b" and DependValue "1" become
        /// ["a","b"] and ["1"], while "a, b" keeps " b" with its space; Confirmation is copied
        /// unchanged.
        /// </summary>
        public static List<ListMapValue> GetValueMaps(List<MapValue> valueMap)
        {
            return valueMap.Select(vm =>
            {
                var m = new ListMapValue();
                m.MainValue = vm.MainValue.Split(',').ToList();
                m.DependValue = vm.DependValue.Split(',').ToList();
                m.Confirmation = vm.Confirmation;
                return m;
            }).ToList();
        }
    }
}
