/*
 * Stores forms keyed by MetaForm.UniqueId, which is "entityId.name". For example, ("Task", "Edit")
 * gives the key "Task.Edit".
 */
using System.Collections.Generic;

namespace Talreren.App.Core.Model
{
    public class MetaFormRepository
    {
        private readonly Dictionary<string, MetaForm> mMetaFormList = new Dictionary<string, MetaForm>();

        public IEnumerable<MetaForm> MetaForms => mMetaFormList.Values;

        public MetaForm AddMetaForm(string meta_entityId, string name)
        {
            var form = new MetaForm
            {
                MetaEntityId = meta_entityId,
                Name = name
            };

            // On a repeated key, the existing instance is reset and returned, so references to it
            // held elsewhere stay valid. Reset clears only cells and splits, so Label and Type
            // survive.
            var oldForm = GetMetaForm(form.UniqueId);
            if (oldForm == null)
            {
                mMetaFormList.Add(form.UniqueId, form);
            }
            else
            {
                oldForm.Reset();
                form = oldForm;
            }
            return form;
        }

        public MetaForm GetMetaForm(string key)
        {
            // An unknown key yields null; a null key makes ContainsKey throw
            // ArgumentNullException.
            return mMetaFormList.ContainsKey(key) ? mMetaFormList[key] : null;
        }
    }
}
