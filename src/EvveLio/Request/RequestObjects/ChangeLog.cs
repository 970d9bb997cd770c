/*
 * A list of change events with helpers to collapse it to each resource's latest event and to
 * filter by resource type.
 */
using System.Collections.Generic;
using MellaTix.Utilities;
using System.Runtime.InteropServices;

namespace EvveLio.Request.RequestObjects
{
    [ComVisible(false)]
    public class ChangeLog:List<ChangeLogItem>
    {
        /// <summary>
        /// Replaces the contents in place with one item per resource_id, the one with the largest
        /// microtime. On a tie the item seen first stays. Example: A at 1.0, B at 1.2 and A at 2.5
        /// leave A at 2.5 and B at 1.2. A null resource_id makes the dictionary throw.
        /// </summary>
        public void FilterToCurrentState()
        {
            Dictionary<string, ChangeLogItem> mostRecentValues = new Dictionary<string, ChangeLogItem>();
            foreach (ChangeLogItem item in this)
            {
                if (!mostRecentValues.ContainsKey(item.resource_id))
                {
                    mostRecentValues.Add(item.resource_id, item);
                }
                else
                {
                    if (mostRecentValues[item.resource_id].microtime < item.microtime)
                    {
                        mostRecentValues[item.resource_id] = item;
                    }
                }
            }

            // Clearing waits until after the loop, because the list cannot change while it is
            // being enumerated. The new order follows the dictionary's enumeration and is not
            // guaranteed.
            this.Clear();
            this.AddRange(mostRecentValues.Values);
        }

        /// <summary>
        /// Returns a new list in the original order and leaves this list unchanged.
        /// </summary>
        public List<ChangeLogItem> getByResourceType(ResourceType resourceType)
        {
            List<ChangeLogItem> filteredChanges = new List<ChangeLogItem>();
            foreach (ChangeLogItem item in this)
            {
                if (item.resource_type == resourceType)
                {
                    filteredChanges.Add(item);
                }
            }
            return filteredChanges;
        }
    }
}
