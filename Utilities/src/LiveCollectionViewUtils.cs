using System.ComponentModel;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Helpers that switch a collection view into live filtering without the caller checking the
    /// view type first.
    /// </summary>
    public static class LiveCollectionViewUtils
    {
        /// <summary>
        /// Перевести представление коллекции в режим According to the LiveFiltering.
        /// </summary>
        /// <param name="collectionView">A modifiable view.</param>
        /// <param name="involvedProperties"> specified properties.
        /// that involved in the LiveFiltering.</param>
        /// <remarks>
        /// All properties will bi added to the ICollectionViewLiveShaping.LiveFilteringProperties
        /// if the ICollectionViewLiveShaping.CanChangeLiveFiltering. Next switch to the According to LiveFiltering
        /// will be done, if the ICollectionViewLiveShaping.CanChangeLiveFiltering
        /// property is true.
        /// <para>Если collectionView не модифицируемый вид, то ничего не произойдет и никаких сообщений об ошибке.</para>
        /// </remarks>
        public static void ActiveLiveFiltering(ICollectionView collectionView, IList<string> involvedProperties)
        {
            // Views that do not implement ICollectionViewLiveShaping are ignored without an error.
            var liveCollectionView = collectionView as ICollectionViewLiveShaping;
            if(liveCollectionView == null)
                return;

            if(liveCollectionView.CanChangeLiveFiltering)
            {
                // Names are added without a duplicate check, so repeated calls append the same
                // property again. A null list throws. The properties are added before
                // IsLiveFiltering is switched on.
                foreach(var prop in involvedProperties)
                {
                    liveCollectionView.LiveFilteringProperties.Add(prop);
                }
                liveCollectionView.IsLiveFiltering = true;
            }
        }

        /// <summary>
        /// Перевести представление коллекции в режим According to the LiveFiltering.
        /// </summary>
        /// <param name="collectionView">A modifiable view.</param>
        /// <remarks>
        /// Next switch to the According to LiveFiltering
        /// will be done, if the ICollectionViewLiveShaping.CanChangeLiveFiltering
        /// property is true.
        /// <para>Если collectionView не модифицируемый вид, то ничего не произойдет и никаких сообщений об ошибке.</para>
        /// </remarks>
        public static void ActiveLiveFiltering(ICollectionView collectionView)
        {
            // This overload only switches live filtering on. The view keeps whatever
            // LiveFilteringProperties it already holds.
            var liveCollectionView = collectionView as ICollectionViewLiveShaping;
            if(liveCollectionView == null)
                return;

            if(liveCollectionView.CanChangeLiveFiltering)
            {
                liveCollectionView.IsLiveFiltering = true;
            }
        }
    }
}
