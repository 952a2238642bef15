/*
 * Dispatches collision callbacks between object instances that are grouped by string tags. An
 * instance's definition lists the tags it listens for and the tags it is hit as. Register and
 * Unregister file the instance under each of those tags. Update pairs every live listener of a tag
 * with every other live generator of the same tag. A generator with its own collision method
 * handles the pair itself; all other pairs are tested as overlapping circles.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace DataDrivenGameFW
{
    public class Physics
    {
        /// <summary>
        /// Maps each tag to the instances that listen for it.
        /// </summary>
        private Dictionary<string, List<ObjectInstance>> listeners = new Dictionary<string, List<ObjectInstance>>();
        private Dictionary<string, List<ObjectInstance>> generators = new Dictionary<string, List<ObjectInstance>>();
        public Physics()
        {
        }
        /// <summary>
        /// Register an ObjectInstance to collision system
        /// </summary>
        public void Register(ObjectInstance instance)
        {
            // Repeated tags or a second Register call add the instance again, so it sees each
            // matching collision that many times.
            foreach (string listener in instance.Definition.PhysicalListeners)
            {
                if (!listeners.ContainsKey(listener))
                {
                    listeners.Add(listener, new List<ObjectInstance>());
                }
                listeners[listener].Add(instance);
            }
            foreach (string type in instance.Definition.PhysicalTypes)
            {
                if (!generators.ContainsKey(type))
                {
                    generators.Add(type, new List<ObjectInstance>());
                }
                generators[type].Add(instance);
            }
        }
        public void Unregister(ObjectInstance instance)
        {
            // Each tag must already have a list, which Register guarantees; for an instance that
            // was never registered, the dictionary indexer throws KeyNotFoundException. Remove
            // drops one occurrence.
            foreach (string listener in instance.Definition.PhysicalListeners)
            {
                listeners[listener].Remove(instance);
            }
            foreach (string type in instance.Definition.PhysicalTypes)
            {
                generators[type].Remove(instance);
            }
        }
        public void Update(GameTime gameTime)
        {
            foreach (KeyValuePair<string, List<ObjectInstance>> pair in listeners)
            {
                if (generators.ContainsKey(pair.Key))
                {
                    // Handlers run while these lists are being enumerated, so registering or
                    // unregistering from inside a handler makes the enumerator throw.
                    foreach (ObjectInstance source in pair.Value)
                    {
                        if (!source.IsDead)
                        {
                            Vector2 sourcePosition = source.Position;
                            float sourceRadius = source.Radius;
                            foreach (ObjectInstance target in generators[pair.Key])
                            {
                                if (target != source && !target.IsDead)
                                {
                                    // The generator's own method receives the listener, and no
                                    // distance test is made here.
                                    if (target.HasCollisionMethod())
                                    {
                                        // call self's solver
                                        target.Collide(source, ObjectDefinition.FunctionType.Collision, pair.Key, gameTime);
                                    }
                                    else
                                    {
                                        Vector2 targetPosition = target.Position;
                                        float targetRadius = target.Radius;
                                        float resultRadius = targetRadius + sourceRadius;
                                        // Circles touch when the squared distance is at most the
                                        // squared radius sum: radii 3 and 4 give 49, and centres 7
                                        // apart also give 49, which counts as a hit.
                                        resultRadius *= resultRadius;
                                        if (Vector2.DistanceSquared(sourcePosition, targetPosition) <= resultRadius)
                                        {
                                            source.InvokeFunction(ObjectDefinition.FunctionType.Collision, pair.Key, gameTime, target);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drops every registration for both roles.
        /// </summary>
        public void Clear()
        {
            listeners.Clear();
            generators.Clear();
        }
    }
}
