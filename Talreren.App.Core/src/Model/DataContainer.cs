/*
 * Holds one server response as a flat list of entities plus a tree of logic nodes that starts at
 * RootNode. AddEntity keeps the list and two case-insensitive dictionaries, one by Id and one by
 * Uid, in step. Logic nodes are kept in insertion order, and each node's Index is set to its
 * position in that order. After loading, UpdateReferences or UpdateReferences2 passes the work
 * down the tree from RootNode. UpdateReferences2 first rebuilds the uid index from Entities.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PCLStorage;

namespace Talreren.App.Core.Model
{

    public class DataContainer
    {
        public LogicNode RootNode
        {
            get;
            set;
        }

        /// <summary>
        /// Scans logicNodes in order and returns the first non-group node whose entity Uid equals
        /// uid exactly. Unlike the dictionaries, this match is case-sensitive, and null means no
        /// node matched.
        /// </summary>
        public LogicNode GetBrowseToNode(string uid)
        {
            return logicNodes.FirstOrDefault(x => !x.IsGroup && x.Entity.Uid == uid);
        }

        public string RootUid
        {
            get
            {
                return RootNode?.Entity?.Uid;
            }
        }

        public List<Entity> Entities
        {
            get;
            set;
        } = new List<Entity>();

        protected Dictionary<string, Entity> dicoEntitiesById = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        protected Dictionary<string, Entity> dicoEntitiesByUid = new Dictionary<string, Entity>(StringComparer.OrdinalIgnoreCase);
        protected List<LogicNode> logicNodes = new List<LogicNode>();

        /// <summary>
        /// Returns null for an index at or past the end of the list instead of throwing.
        /// </summary>
        public LogicNode GetLogicNode(int index)
        {
            if (index < logicNodes.Count)
            {
                return logicNodes[index];
            }
            return null;
        }

        /// <summary>
        /// The first entity with a given Id wins, ignoring case. A later entity with a new Id but
        /// an existing Uid is still added to Entities and replaces the existing Uid entry.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (!dicoEntitiesById.ContainsKey(entity.Id))
            {
                dicoEntitiesById[entity.Id] = entity;
                dicoEntitiesByUid[entity.Uid] = entity;
                Entities.Add(entity);
            }
        }

        public Entity GetEntityById(string id)
        {
            Entity entity;
            dicoEntitiesById.TryGetValue(id, out entity);
            return entity;
        }

        public Entity GetEntityByUid(string uid)
        {
            Entity entity;
            dicoEntitiesByUid.TryGetValue(uid, out entity);
            return entity;
        }

        /// <summary>
        /// Index is set before the add, so GetLogicNode(node.Index) returns this node: the first
        /// node gets 0, the next gets 1.
        /// </summary>
        public void AddLogicNode(LogicNode node)
        {
            node.Index = logicNodes.Count;
            logicNodes.Add(node);
        }

        public void UpdateReferences()
        {
            if (RootNode == null)
            {
                return;
            }

            RootNode.UpdateReferences();
        }

        public void UpdateReferences2()
        {
            // This rebuilds the uid lookup from Entities, ignoring case as AddEntity does. Duplicate
            // uids throw here.
            this.dicoEntitiesByUid = this.Entities.ToDictionary(x => x.Uid, x => x, StringComparer.OrdinalIgnoreCase);

            if (RootNode == null)
            {
                return;
            }
            RootNode.UpdateReferences2(this, null);
        }

        /// <summary>
        /// RootNode must be set. If BrowseToUid names an entity in Entities, matched
        /// case-sensitively, that entity is returned. Otherwise the root's own entity is returned,
        /// including when no entity matches.
        /// </summary>
        public Entity GetMainDataEntity()
        {
            Entity mainDataEntity = null;
            if (RootNode.BrowseToUid != null)
            {
                mainDataEntity = Entities.FirstOrDefault(x => x.Uid == RootNode.BrowseToUid);
            }

            if (mainDataEntity == null)
                mainDataEntity = RootNode.Entity;
            return mainDataEntity;
        }
    }
}
