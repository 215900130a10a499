/*
 * Wraps one node of a laid-out graph for drawing, and its constructor builds wrappers for the
 * whole subtree below it. Each wrapper derives its kind and icon, then its color from the entity
 * layout, then its labels, so every display value is fixed once at construction. GetNodes flattens
 * the tree for rendering. SelectCommand decides on tap whether to show the node's error, start a
 * purchase, or open a subgraph, group list or entity page, passing along the root uid and the
 * node's index.
 */
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Talreren.App.Core.Resx;
using Talreren.App.Core.Services;
using Plugin.Clipboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    public class GraphItemViewModel : TalrerenViewModelBase
    {
        private readonly DataContainer container;
        private readonly string RootUid;
        private readonly Entity entity;
        private MetaEntityLayout layout;
        private string EntityId => Model.Node.MetaEntityId;

        private readonly List<GraphItemViewModel> children = new List<GraphItemViewModel>();
        private readonly MetadataContainer metadata;

        public GraphItemViewModel(IPage page, GraphNode graphNode, MetadataContainer metadata, string rootUid)
        {
            Page = page;
            Model = graphNode;
            container = Model.Node.DataContainer;
            this.metadata = metadata;
            entity = Model.Node.Entity;
            // The whole tree shares this uid, and every page opened from a node is given it to
            // identify the graph.
            RootUid = rootUid;

            // ApplyColor runs before ApplyLabel, so the layout field is set when labels are built.
            ApplyType();

            ApplyColor();

            ApplyLabel();

            // Recursion builds the full subtree, and each child gets the same page, metadata and
            // root uid.
            foreach (var child in graphNode.Children)
                children.Add(new GraphItemViewModel(page, child, metadata, rootUid));
        }

        public IReadOnlyList<GraphItemViewModel> Children => children.AsReadOnly();

        public string Color { get; private set; }

        public string Icon { get; private set; }

        public Point Point => new Point(Model.X, Model.Y);

        /// <summary>
        /// The parent's position, used as the start of the edge drawn to this node. It is null for
        /// a node with no father.
        /// </summary>
        public Point? FromPoint => Model.Father != null ? new Point(Model.Father.X, Model.Father.Y) : (Point?)null;

        public double X => Model.X;

        public double Y => Model.Y;

        public bool IsFavorite => AllServices.MainService.IsFavorite(entity?.Uid);

        public bool HasError => Model.Node.HasError;

        public bool IsDisabled => Model.Node.IsDisabled;

        public NodeType Type { get; set; }

        public bool IsBold => Type == NodeType.Root;

        public bool IsNormal => !IsBold;

        public string Label { get; private set; }

        public string Label2 { get; private set; }

        public bool HasLabel => !string.IsNullOrWhiteSpace(Label);

        public bool HasLabel2 => !string.IsNullOrWhiteSpace(Label2);

        /// <summary>
        /// True only for a group at depth 1 that has at least one non-integrated child which itself
        /// has a non-integrated child, so there is something to show one level further down.
        /// </summary>
        public bool CanOpenSubgraph => Model.Z == 1 &&
                                       Model.Node.IsGroup &&
                                       Model.Node.Children.Where(x => !x.IsIntegrated).Any(c => c.Children.Where(x => !x.IsIntegrated).Count() > 0);

        public GraphNode Model { get; internal set; }

        private void ApplyType()
        {
            // A non-group node is the root when it has no father. A group is a folder root at
            // depth 0 and a leaf at any other depth.
            if (!Model.Node.IsGroup)
            {
                if (Model.Father == null)
                    Type = NodeType.Root;
                else
                    Type = NodeType.Node;
            }
            else
                Type = Model.Z == 0 ? NodeType.FolderRoot : NodeType.Leaf;

            // Fallback icon for any type the switch below does not match.
            Icon = "bubble_folder_open.png";
            switch (Type)
            {
                case NodeType.Root:
                case NodeType.Node:
                    Icon = "bubble_node.png";
                    break;
                case NodeType.GroupNode:
                    Icon = "bubble_folder_open.png";
                    break;
                case NodeType.Leaf:
                    // A leaf shows a filled folder when it has a subgraph to open, and an empty
                    // one otherwise.
                    Icon = CanOpenSubgraph ? "bubble_folder_filled.png" : "bubble_folder_empty.png";
                    break;
                case NodeType.FolderRoot:
                    Icon = "bubble_folder_empty.png";
                    break;
            }
        }

        private void ApplyColor()
        {
            layout = metadata.GetLayoutById(EntityId);

            // Without a layout, Color stays null, and ApplyLabel later receives a null layout.
            if (layout == null)
                return;

            // For a group, the split id comes from its first non-group child; a node without an
            // entity has no split id.
            var groupId = Model.Node.IsGroup ? Model.Node.Children.Where(x => !x.IsGroup).FirstOrDefault()?.Entity?.SplitId : entity?.SplitId;
            // A split layout whose id matches wins over the layout's own color. For example, a
            // split color "red" gives "#FFE10101". An empty split color falls back to
            // layout.Color, and an unknown name falls back to silver.
            var splitColor = layout?.SplitLayouts?.FirstOrDefault(l => l.Id == groupId)?.Color;
            Color = ColorHelper.GetHexColorOrDefault(!string.IsNullOrEmpty(splitColor) ? splitColor : layout?.Color);
        }

        private void ApplyLabel()
        {
            if (!Model.Node.IsGroup && entity != null)
            {
                // Label is still null on the first call, so this branch always runs from the
                // constructor.
                if (!HasLabel)
                {
                    // The first two label/field pairs become the two label lines. When there are
                    // fewer pairs, each missing one is passed on as null.
                    var firstPair = metadata.GetEntityLabelsAndFields(entity, layout).FirstOrDefault();
                    Label = GetFieldLabel(EntityId, firstPair);
                    var secondPair = metadata.GetEntityLabelsAndFields(entity, layout).Skip(1).FirstOrDefault();
                    Label2 = GetFieldLabel(EntityId, secondPair);
                }
            }
            else
                Label = Model.Node.Label;
        }

        /// <summary>
        /// Checks run in priority order: an error wins over a disabled state, which wins over an
        /// openable subgraph, then a plain group, then a single entity. A new command is built on
        /// each read.
        /// </summary>
        public ICommand SelectCommand => new Command(async () =>
        {
            if (Model.Node.HasError)
            {
                var title = Model.Node.ErrorTitle ?? string.Empty;
                var msg = Model.Node.ErrorMessage ?? AppResources.DisabledNode;
                var result = await DisplayAlert(title, msg, AppResources.Copy, AppResources.Close);
                // True when the user chose the Copy button. The message is copied, not the title.
                if (result == true)
                {
                    CrossClipboard.Current.SetText(msg);
                    AllServices.Toast.ShortAlert(AppResources.CopiedToClipboard);
                }
            }
            else if (Model.Node.IsDisabled)
            {
                // A successful purchase reloads the mind map tab for the same root with refresh
                // set.
                var result = await Purchase(RootUid);
                if (result.IsSuccess)
                {
                    Refresh(Page, TalrerenTab.Mindmap, new LoadStateEventArgs(new
                    {
                        uid = RootUid,
                        refresh = true,
                    }));
                }
            }
            else if (CanOpenSubgraph)
            {
                // On iOS a subgraph opens as an entity list keyed by the group index. Elsewhere it
                // opens the vertical page with the same index.
                if (Device.RuntimePlatform == "iOS")
                {
                    await this.PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new
                    {
                        rootUid = RootUid,
                        gnIdx = Model.Node.Index,
                    }));
                }
                else
                {
                    await this.PushAsync<VerticalPageViewModel>(new LoadStateEventArgs(new
                    {
                        uid = RootUid,
                        nid = Model.Node.Index,
                    }));
                }
            }
            else if (Model.Node.IsGroup)
            {
                await this.PushAsync<EntityListPageViewModel>(new LoadStateEventArgs(new
                {
                    rootUid = RootUid,
                    gnIdx = Model.Node.Index,
                }));
            }
            else
            {
                await this.PushAsync<EntityPageViewModel>(new LoadStateEventArgs(new
                {
                    rootUid = RootUid,
                    nIdx = Model.Node.Index,
                }));
            }
        });

        public List<GraphItemViewModel> GetNodes()
        {
            return GetNodes(this);
        }

        /// <summary>
        /// Traversal is depth-first pre-order. A root with children A (which has child B) and C
        /// yields root, A, B, C.
        /// </summary>
        private List<GraphItemViewModel> GetNodes(GraphItemViewModel rootNode)
        {
            List<GraphItemViewModel> nodes = new List<GraphItemViewModel>();

            void Traverse(GraphItemViewModel node)
            {
                nodes.Add(node);
                foreach (var child in node.Children)
                {
                    Traverse(child);
                }
            }

            Traverse(rootNode);
            return nodes;
        }

        private string GetFieldLabel(string entity_id, Tuple<MetaField, FieldValue> tuple)
        {
            // A null tuple passes a null field and a null value to FieldHelper.
            return FieldHelper.GetLabel(metadata, container, entity_id, tuple?.Item1, tuple?.Item2, true);
        }
    }
}
