using System.Collections.Generic;

namespace Talreren.App.Core.Model
{
    // Used to build a tree without impacting AcceuilListe, Accueil
    public class GraphNode
    {
        /// <summary>
        /// Horizontal step between a father column and its children. These fields are static and
        /// mutable, so a change affects every graph laid out afterwards.
        /// </summary>
        public static int COLUMN_FATHER_SON_X = 100;
        /// <summary>
        /// Vertical step between sibling boxes in the column layout.
        /// </summary>
        public static int COLUMN_FATHER_SON_Y = 80;

        public LogicNode Node
        {
            get;
            set;
        }

        public GraphNode Father
        {
            get;
            set;
        }

        public List<GraphNode> Children
        {
            get;
        } = new List<GraphNode>();

        // Position de la boite dans l'écran
        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }

        // Z number (d'un arbre à l'autre)
        public int Z
        {
            get;
            set;
        }

        public GraphNode()
        {

        }

        public GraphNode(LogicNode node)
        {
            Node = node;
            // Sets the back reference on the logic node, so a node passed here is re-pointed to
            // the newest GraphNode and must not be null.
            node.GraphNode = this;
        }

        // Build a linear column graph that is used to draw map nodes
        public void BuildColumnGraph()
        {
            // Add managers and detail
            foreach (LogicNode m in Node.GroupNodes)
            {
                GraphNode gm = new GraphNode(m);
                AddChild(gm);

                // In case of a node, add node and numbers
                if (m.IsGrandFather == false)
                {
                    gm.Z = 1;
                }
                else
                {
                    // Add managers and detail
                    gm.BuildColumnGraph();
                }
            }

            // Add details
            foreach (LogicNode d in Node.EntityNodes)
            {
                GraphNode gd = new GraphNode(d);
                AddChild(gd);

                gd.BuildColumnGraph();
            }

            // Create node layout
            BuildColumnMap();
        }

        // Oblige les boîtes à se placer
        private void BuildColumnMap()
        {
            // Le graph d'arbre de racine Root, calcule les positions de ses boîtes (écran)
            ColumnPlace(this, -70, 60, 0);

            X = 0;
            Y = 0;
        }

        // Fait le logiciel de positinnement des boîtes (écran)
        private int ColumnPlace(GraphNode _Root, int _X, int _Y, int _YMax)
        { // Ne dépasse pas _YMax : à gauche
            _Root.X = _X;       // Place cette boîte
            _Root.Y = _Y;

            _X += GraphNode.COLUMN_FATHER_SON_X;               // Colonne suivante (fils)

            foreach (GraphNode f in _Root.Children)
            {      // Parcourt les fils
                _YMax = ColumnPlace(f, _X, _Y, _YMax);  // Place tous les descendants

                _Y += GraphNode.COLUMN_FATHER_SON_Y;               // Boîte suivante (dessous)

                if (_YMax > _Y) _Y = _YMax;             // S'il ne dépasse pas YMax
                else _YMax = _Y;                        // Sinon YMax prend sa valeur
            }

            return _YMax;
        }

        // Add a son to the graph
        public void AddChild(GraphNode g)
        {
            if (g == null)
            {
                Log.I("***GraphNode", "******************* trying to add a null son ***************** ");
            }
            else
            {
                Children.Add(g);
                g.Father = this;
            }
        }
    }
}
