/*
 * Shows one mindmap node as a vertical column graph. LoadState takes the uid and nid navigation
 * values, and OnCreate uses them to fetch the mindmap, build the column graph from node nid and
 * expose its flattened nodes in Nodes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talreren.App.Core.Model;
using Talreren.App.Core.PlatformSpecific;
using Xamarin.Forms;
using static Talreren.App.Core.PlatformSpecific.AllServices;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Represents the vertical column mindmap page view model.
    /// </summary>
    public class VerticalPageViewModel : TalrerenPageViewModelBase
    {
        private string uid;
        /// <summary>
        /// The current node id
        /// </summary>
        private int nid;
        /// <summary>
        /// The root column to display.
        /// </summary>
        private GraphItemViewModel rootNode;

        public List<GraphItemViewModel> Nodes { get; set; }

        public override void LoadState(LoadStateEventArgs args)
        {
            uid = args.GetValueOrDefault<string>("uid") ?? throw new Exception("uid == null");
            // Only a null value throws here; zero passes as a node id.
            nid = args.GetValueAsNullable<int>("nid") ?? throw new Exception("nid == null");
        }

        protected override async Task OnCreate()
        {
            // Load mindmap
            var result = await LoadingAndDisplayPopupIfErrorAsync(MainService.GetMindmapAsync(uid, false));

            // On failure Nodes keeps its earlier value and no change is raised.
            if (!result.HasResult)
            {
                return;
            }

            var node = new GraphNode(result.Result.GetLogicNode(nid));
            node.BuildColumnGraph();

            rootNode = new GraphItemViewModel(Page, node, metadata, uid) { Type = NodeType.FolderRoot };
            Nodes = rootNode.GetNodes();

            // Nodes has a plain setter, so this raise is what tells bindings the list changed.
            RaisePropertyChanged(nameof(Nodes));
        }
    }
}
