/*
 * Lazily created singleton that holds notification records read from a dictionary payload, along
 * with the registered views that display them, matched by EnumNotifyType. Views join through
 * OnAddInstance and at once receive their type's record or a reset. Update replaces every record
 * from the "notify_list" entry and then refreshes all views, while EnableNotify, DoneNotify and
 * IsHaveNotify act on one type. Lookups take the first record or view of a type in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Studio.BC;
using UnityEngine;

namespace Studio.BC
{
    public class BCNotifyController
    {
        private static BCNotifyController _api;
        public static BCNotifyController Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new BCNotifyController();
                }

                return _api;
            }
        }
        
        private List<BCNotifyInstance> _instances;
        private List<BCNotifyInstance> instances
        {
            get
            {
                if (_instances == null)
                {
                    _instances = new List<BCNotifyInstance>();
                }

                return _instances;
            }
        }
        
        private List<BCNotifyData> _dataNotify;
        public List<BCNotifyData> dataNotify
        {
            get
            {
                if (_dataNotify == null)
                {
                    _dataNotify = new List<BCNotifyData>();
                }

                return _dataNotify;
            }
        }
        
        /// <summary>
        /// Syncing on registration lets a view added after Update still show the current record for
        /// its type.
        /// </summary>
        public void OnAddInstance(BCNotifyInstance inst)
        {
            instances.Add(inst);
            BCNotifyData data = dataNotify.Find(x => x.Type == inst.Type);
            if (data != null)
            {
                inst.SetData(data);
            }
            else
            {
                inst.Reset();
            }
        }
        
        public void OnRemoveInstance(BCNotifyInstance inst)
        {
            instances.Remove(inst);
        }

        public void Update(Dictionary<string, object> data)
        {
            List<object> listNotify = data.Get<List<object>>("notify_list", true);
            // A missing list leaves records and views untouched, while an empty list clears all
            // records and resets every view.
            if (listNotify == null)
            {
                return;
            }

            dataNotify.Clear();
            // Each element is cast to Dictionary<string, object>, and an element of another type
            // throws InvalidCastException.
            foreach (Dictionary<string, object> dicData in listNotify)
            {
                BCNotifyData notify = new BCNotifyData(dicData);
                dataNotify.Add(notify);
            }

            foreach (BCNotifyInstance inst in instances)
            {
                BCNotifyData d = dataNotify.Find(x => x.Type == inst.Type);
                if (d != null)
                {
                    inst.SetData(d);
                }
                else
                {
                    inst.Reset();
                }
            }
        }

        /// <summary>
        /// Re-applies the stored records to every view without changing the records themselves.
        /// </summary>
        public void EnableAllNotify()
        {
            foreach (BCNotifyInstance inst in instances)
            {
                BCNotifyData d = dataNotify.Find(x => x.Type == inst.Type);
                if (d != null)
                {
                    inst.SetData(d);
                }
                else
                {
                    inst.Reset();
                }
            }
        }

        public void EnableNotify(EnumNotifyType type)
        {
            BCNotifyData notify = dataNotify.Find(x => x.Type == type);
            // With no stored record, the view gets a fresh record carrying only its type; that
            // record is not added to dataNotify, so IsHaveNotify stays false for it.
            if (notify == null)
            {
                notify = new BCNotifyData();
                notify.Type = type;
            }
            BCNotifyInstance inst = instances.Find(x => x.Type == type);
            if (inst != null)
            {
                inst.SetData(notify);
            }
        }

        public void DoneNotify(EnumNotifyType type)
        {
            // Only the first view of the type is reset and unregistered, whereas every record of
            // that type is removed.
            BCNotifyInstance inst = instances.Find(x => x.Type == type);
            if (inst != null)
            {
                inst.Reset();
                instances.Remove(inst);
            }

            int removeCount = dataNotify.RemoveAll(x => x.Type == type);
        }

        public bool IsHaveNotify(EnumNotifyType type)
        {
            // Depends only on stored records, not on whether a view is registered.
            return dataNotify.Any(x => x.Type == type);
        }

        public BCNotifyData GetNotifyData(EnumNotifyType type)
        {
            BCNotifyData data = dataNotify.Find(x => x.Type == type);
          
            if (data != null)
            {
                return data;
            }

            return null;
        }
    }
}
