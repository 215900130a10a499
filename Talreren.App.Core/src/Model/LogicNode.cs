/*
 * Tree of logic nodes whose Children mix group nodes and entity nodes, told apart by IsGroup.
 * UpdateReferences and UpdateReferences2 walk the tree depth first, mark a node's father as
 * IsGrandFather when the node has children, and resolve Entity for non-group nodes from the
 * DataContainer. UpdateReferences2 also sets DataContainer and Father on every node, registers
 * each node with the container, and mirrors the tree into the linked GraphNode objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.GoogleMaps;

namespace Talreren.App.Core.Model
{
    public class LogicNode
    {
        // Browse to Uid
        public string BrowseToUid
        {
            get;
            set;
        }

        // Label
        public string Label
        {
            get;
            set;
        }

        public bool IsGroup
        {
            get;
            set;
        }

        // Id
        public string Id
        {
            get;
            set;
        }

        // MetaEntity id
        public string MetaEntityId
        {
            get;
            set;
        }

        // Tells that a given node is also a father which was important for the old AccueilListe
        public bool IsGrandFather
        {
            get;
            set;
        }

        // Index number for node ordering
        public int Index
        {
            get;
            set;
        }

        public Entity Entity
        {
            get;
            set;
        }

        // Father node
        public LogicNode Father
        {
            get;
            set;
        }

        // References the children nodes
        public List<LogicNode> Children
        {
            get;
            set;
        } = new List<LogicNode>();

        // Cross reference to the old graph node.
        public GraphNode GraphNode
        {
            get;
            set;
        }

        // References thte top level data container
        public DataContainer DataContainer
        {
            get;
            set;
        }

        // Is disabled
        public bool IsDisabled
        {
            get;
            set;
        }

        // Is integrated
        public bool IsIntegrated
        {
            get;
            set;
        }

        // Has error
        public bool HasError
        {
            get
            {
                // An error counts as present as soon as either text is non-null.
                return ErrorTitle != null || ErrorMessage != null;
            }
        }

        // Error title
        public string ErrorTitle
        {
            get;
            set;
        }

        // Error message
        public string ErrorMessage
        {
            get;
            set;
        }

        // Uid used to link the node to its representative entity
        public string Uid
        {
            get;
            set;
        }

        public IEnumerable<LogicNode> GroupNodes
        {
            get
            {
                // The filter is lazy, so it is re-run over the current Children each time the
                // sequence is enumerated, and it keeps their order.
                return Children.Where(x => x.IsGroup == true);
            }
        }

        public IEnumerable<LogicNode> EntityNodes
        {
            get
            {
                return Children.Where(x => x.IsGroup == false);
            }
        }

        public IEnumerable<LogicNode> DirectAndIndirectEntityNodes
        {
            get
            {
                // Only one level of groups is looked into: with direct entity A, group G holding
                // entity B, and G holding group H with entity C, this yields A then B, but not C.
                return EntityNodes.Concat(GroupNodes.SelectMany(x => x.EntityNodes));
            }
        }

        /// <summary>
        /// Reads DataContainer without assigning it, so every non-group node must already have one
        /// set, or GetEntityById cannot be reached.
        /// </summary>
        public void UpdateReferences()
        {
            if (Father != null)
            {
                if (Children.Count > 0)
                {
                    // The flag goes on the father, not on this node: in root → group → entity, the
                    // group has a child, so root becomes a grandfather. A flag set earlier is
                    // never reset to false here.
                    Father.IsGrandFather = true;
                }
            }

            if (IsGroup == false)
            {
                Entity = DataContainer.GetEntityById(Id);
            }

            foreach (LogicNode child in Children)
            {
                child.UpdateReferences();
            }
        }

        // Used when coming back from the server
        public void UpdateReferences2(DataContainer dataContainer, LogicNode father = null)
        {
            // Links are assigned before registration, so the container receives the node with its
            // container and father already set.
            DataContainer = dataContainer;
            Father = father;

            dataContainer.AddLogicNode(this);

            // Re-points an existing graph node at this node instance, keeping the two-way link
            // that the GraphNode constructor sets up.
            if (GraphNode != null)
            {
                GraphNode.Node = this;
            }

            if (Father != null)
            {
                if (Children.Count > 0)
                {
                    Father.IsGrandFather = true;
                }
            }

            if (IsGroup == false)
            {
                // Recherche la détail liaison : EntityId
                Entity = dataContainer.GetEntityByUid(Uid) ?? throw new Exception();
            }

            foreach (LogicNode child in Children)
            {
                // GraphNode.AddChild appends without checking, so each run of this walk adds the
                // child's graph node to this graph node again.
                if ((GraphNode != null) && (child.GraphNode != null))
                {
                    GraphNode.AddChild(child.GraphNode);
                }
                // The recursion depth equals the depth of the tree.
                child.UpdateReferences2(dataContainer, this);
            }
        }

        // Il faut que ce soit des nodes
        public void AddChild(LogicNode n)
        {
            // A null child is ignored without notice.
            if (n == null)
            {
                return;
            }

            Children.Add(n);
            // The node is not removed from the Children of a previous father, so adding it under a
            // second father leaves it listed under both.
            n.Father = this;
        }

        public LogicNode GetChild(int i)
        {
            // Throws ArgumentOutOfRangeException when i is outside 0 to Children.Count - 1.
            return Children[i];
        }
    }
}
