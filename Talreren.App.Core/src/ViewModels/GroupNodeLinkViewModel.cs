/*
 * Presents a logic group node as a tappable link that shows its label, layout icon and colour. On
 * tap it starts a purchase, opens the one entity the node reaches, or opens an entity list. The
 * layout is looked up once in the constructor from the node's meta-entity id, and both Icon and
 * Color reuse it.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.Services;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class GroupNodeLinkViewModel : TalrerenViewModelBase
    {
        private readonly LogicNode model;
        private readonly MetaEntityLayout layout;
        private readonly DataContainer data;
        private readonly MetadataContainer metadata;
        private readonly string rootUid;

        public GroupNodeLinkViewModel(IPage page, LogicNode model, MetadataContainer metadata, DataContainer data, string rootUid)
        {
            Page = page;
            this.model = model;
            this.data = data;
            this.metadata = metadata;
            layout = metadata.GetLayoutById(model.MetaEntityId);
            this.rootUid = rootUid;
        }

        /// <summary>
        /// A null layout gives ".png".
        /// </summary>
        public string Icon => layout?.Icon + ".png";

        /// <summary>
        /// A missing layout passes null to the colour helper.
        /// </summary>
        public string Color => ColorHelper.GetHexColorOrDefault(layout?.Color);

        public string Label => model.Label;

        public bool IsDisabled => model.IsDisabled;

        /// <summary>
        /// Each read builds a new Command. The checks run as disabled, then single entity, then
        /// list, and only the first match acts.
        /// </summary>
        public ICommand ShowCommand => new Command(async () =>
        {
            // si dataset non chargé, payer
            if (model.IsDisabled)
            {
                var result = await Purchase(rootUid);
                if (result.IsSuccess)
                {
                    Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new
                    {
                        uid = rootUid,
                        refresh = true,
                    }));
                }
            }
            else if (model.DirectAndIndirectEntityNodes.Count() == 1)
            {
                // The count above was exactly one, so Single yields that node, and its index opens
                // the entity page directly.
                var node = model.DirectAndIndirectEntityNodes.Single();
                await this.PushAsync<EntityPageViewModel>(new LoadStateEventArgs(new
                {
                    rootUid,
                    nIdx = node.Index,
                }));
            }
            else
            {
                // Zero or several reachable entities both open the list, keyed by the group's own
                // index.
                await this.PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new
                {
                    rootUid,
                    gnIdx = model.Index,
                }));
            }
        });

        public override string ToString() => model.Label;
    }
}
