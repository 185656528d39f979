/*
 * Maintains GobbleComponents, which NucleusSystem attaches to a parasite that latched onto a
 * nucleus. Each update counts the component's cooldown down in seconds. Once the nucleus it points
 * to is destroyed, the owning enemy loses all of its gobble components and is retargeted at a
 * random surviving nucleus. Its animation delay also returns from 20 to 50, undoing the speed-up
 * NucleusSystem applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MGGamecode.Components;
using MGGamecode.Core;
using Microsoft.Xna.Framework;

namespace MGGamecode.GameSystems
{
    public class GobblerSystem : GameSystem
    {
        private readonly List<NucleusComponent> nucleusComponents;
        private readonly Random randomizer = new Random();

        public GobblerSystem(List<NucleusComponent> nucleusComponents)
        {
            this.nucleusComponents = nucleusComponents;
        }

        public override bool CanProcess(Entity entity)
        {
            bool foundGobbler = false;

            entity.Components.ForEach(component =>
            {
                if (component is GobbleComponent)
                {
                    foundGobbler = true;
                }
            });
            return foundGobbler;
        }

        public override void Update(Entity entity, int timePassed)
        {
            GobbleComponent gobbleComponent = entity.GetFirstComponent<GobbleComponent>();
            if (gobbleComponent != null)
            {
                // timePassed is in milliseconds, so 16 ms lowers Cooldown by 0.016; NucleusSystem
                // compares it against zero and refills it from Delay.
                gobbleComponent.Cooldown -= timePassed / 1000f;
            }
            // Nucleus must be set; NucleusSystem assigns it together with OwningEnemy when it adds
            // the component.
            if (gobbleComponent != null && gobbleComponent.Nucleus.IsDestroyed && gobbleComponent.OwningEnemy != null)
            {
                // With its gobble components gone, the enemy again passes NucleusSystem's
                // first-contact check and can latch onto another nucleus.
                RemoveGobblers(gobbleComponent);

                FindNewNucleus(gobbleComponent);

                AnimationComponent animation = gobbleComponent.OwningEnemy.GetFirstComponent<AnimationComponent>();
                if (animation != null && animation.Delay == 20)
                {
                    animation.Delay = 50;
                }
            }
        }

        private static void RemoveGobblers(GobbleComponent component)
        {
            IEnumerable<GobbleComponent> gobbleComponents = component.OwningEnemy.GetComponents<GobbleComponent>();
            foreach (GobbleComponent gobble in gobbleComponents)
            {
                component.OwningEnemy.RemoveComponent(gobble);
            }
        }

        private void FindNewNucleus(GobbleComponent component)
        {
            List<NucleusComponent> nucleusList = nucleusComponents.Where(n => !n.IsDestroyed).ToList();
            if (nucleusList.Count < 1)
            {
                // With no live nucleus left, the movement target keeps pointing at the destroyed
                // one.
                return;
            }

            ParasiteMovementComponent movement = component.OwningEnemy.GetFirstComponent<ParasiteMovementComponent>();
            if (movement != null)
            {
                movement.Target = GetRandomNucleusPosition(nucleusList);
            }
        }

        private Vector2 GetRandomNucleusPosition(List<NucleusComponent> components)
        {
            return components[randomizer.Next(components.Count) % components.Count].Position;
        }

        public override void Render(Entity entity, int timePassed, Vector2 offset)
        {
            //noop
        }
    }
}
