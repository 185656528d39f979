/*
 * An entity is a bag of components plus an optional place in a parent–child tree. Components are
 * looked up by type in the order they were added. Children are reparented so each entity has at
 * most one parent. A priority flag and a destroy flag are only recorded here for other code to
 * read.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MGGamecode.Components;

namespace MGGamecode.Core
{
    public class Entity
    {
        public List<IComponent> Components { get; private set; }
        public bool HasChildren { get { return this.children != null && this.children.Count > 0; } }
        /// <summary>
        /// Yields null, not an empty sequence, when no child has been added or the last one was
        /// removed, so check HasChildren first.
        /// </summary>
        public IEnumerable<Entity> Children { get { return this.children; } }
        public bool HasParent { get { return this.parent != null; } }
        public Entity Parent { get { return this.parent; } }
        public bool IsDestroyed { get { return this.destroy; } }
        public bool PriorityProcessing { get { return priorityProcessing; } }

        private Entity parent;
        private List<Entity> children;
        private bool destroy = false;
        private bool priorityProcessing = false;

        public Entity()
        {
            this.Components = new List<IComponent>();
        }

        public T AddComponent<T>() where T : IComponent, new()
        {
            T component = new T();
            this.Components.Add(component);

            return component;
        }

        /// <summary>
        /// Adds a clone of the template, so the template itself can be reused for many entities.
        /// </summary>
        public T AddComponent<T>(T template) where T : Component<T>
        {
            T clone = template.Clone();
            this.Components.Add(clone);

            return clone;
        }

        public void RemoveComponent(IComponent component)
        {
            this.Components.Remove(component);
        }


        public IEnumerable<T> GetComponents<T>() where T : IComponent
        {
            return this.Components.FindAll(c => c is T).Cast<T>();
        }

        public T GetFirstComponent<T>() where T : IComponent
        {
            // Gives default (null for class components) when the entity has no component of type
            // T.
            return this.GetComponents<T>().FirstOrDefault();
        }

        public void AddPriorityChild(Entity entity)
        {
            AddChild(entity);
            entity.priorityProcessing = true;
        }

        public void AddChild(Entity entity)
        {
            if (children == null)
                children = new List<Entity>();

            // Re-adding an existing child does nothing, which keeps the list free of duplicates.
            if (entity.parent == this)
                return;

            if (entity.parent != null)
                entity.parent.RemoveChild(entity);

            entity.parent = this;
            children.Add(entity);
        }

        public void RemoveChild(Entity entity)
        {
            if (children == null)
                return;

            if (entity.parent == this && children.Remove(entity))
            {
                entity.parent = null;
                entity.priorityProcessing = false;
            }

            // Dropping the empty list makes HasChildren false and Children null again.
            if (children.Count == 0)
                children = null;
        }

        public void Destroy()
        {
            destroy = true;
        }
    }
}
