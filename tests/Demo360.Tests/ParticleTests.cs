/*
 * Tests of the particle engine, run on a hand-made clock. Each test builds a ParticleSystem, adds
 * emitters with modifiers or controllers, triggers them directly and advances the system through
 * Step, which builds a GameTime from a running total kept per test instance. Active copies an
 * emitter's linked list of live particles, and the assertions check ages, momenta, colours, counts
 * and draw calls against values worked out from the settings. The thread test shares m_Frames
 * between the game loop and a triggering thread so the two stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MercuryParticleEngine;
using MercuryParticleEngine.Controllers;
using MercuryParticleEngine.Emitters;
using MercuryParticleEngine.Modifiers;
using Xunit;

/// <summary>
/// The particle engine, with emitters set up as CDummyParticlesScene sets them up, minus the timed
/// triggers (the tests trigger directly so that no real time is involved).
/// </summary>
public class ParticleTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test's clock starts at zero.
    /// </summary>
    private TimeSpan m_Total = TimeSpan.Zero;
    /// <summary>
    /// Incremented with Interlocked by the loop that updates the system and read with Volatile by
    /// the triggering thread.
    /// </summary>
    private int m_Frames;

    /// <summary>
    /// Adds the step to the running total: Step(100) followed by Step(250) gives a total of 350 ms
    /// and an elapsed time of 250 ms.
    /// </summary>
    private GameTime Step(double milliseconds)
    {
        TimeSpan elapsed = TimeSpan.FromMilliseconds(milliseconds);
        m_Total += elapsed;
        return new GameTime(m_Total, elapsed);
    }

    /// <summary>
    /// Copies the live particles by walking Next from FirstActiveParticle; the list is empty when
    /// there are none.
    /// </summary>
    private static List<Particle> Active(Emitter emitter)
    {
        List<Particle> particles = new List<Particle>();
        for (LinkedListNode<Particle> node = emitter.FirstActiveParticle; node != null; node = node.Next)
        {
            particles.Add(node.Value);
        }
        return particles;
    }

    private static SprayEmitter Fireworks(ParticleSystem system)
    {
        // Budget 500. The first test reads Pi and PiOver4 as spraying upward with a spread of π/4,
        // so ±π/8 either side of straight up.
        SprayEmitter fireworks = new SprayEmitter(system, 500, MathHelper.Pi, MathHelper.PiOver4);
        fireworks.Position = new Vector2(300f, 600f);
        fireworks.ParticleSpeed = 500f;
        // A speed of 500 with range 100 yields launch speeds from 450 to 550 px/s.
        fireworks.ParticleSpeedRange = 100f;
        fireworks.ParticleLifespan = 2000;
        fireworks.ParticleOpacity = 0.25f;
        // 350 px/s² downward adds 35 to Y momentum over each 0.1 s.
        fireworks.ApplyModifier(new GravityModifier(0f, 350f));
        return fireworks;
    }

    [Fact]
    public void TriggeredFireworkRisesUnderGravityAgesAndRetiresAtItsLifespan()
    {
        ParticleSystem system = new ParticleSystem();
        SprayEmitter fireworks = Fireworks(system);

        system.Update(Step(100));
        // Without a trigger, an update emits nothing.
        Assert.Empty(Active(fireworks));

        fireworks.Trigger();
        system.Update(Step(100));
        Particle rocket = Assert.Single(Active(fireworks));
        // Age is a fraction of the lifespan: 100 ms / 2000 ms = 0.05.
        Assert.Equal(0.05f, rocket.Age, 3);
        Assert.Equal(0.25f, rocket.Opacity);
        // Sprayed upwards within π/8 of straight up at 450..550 px/s, then 0.1 s of gravity.
        Assert.InRange(rocket.Momentum.Y, -550f + 35f, -450f * (float)Math.Cos(MathHelper.Pi / 8) + 35f);
        Vector2 position = rocket.Position;
        Vector2 momentum = rocket.Momentum;

        system.Update(Step(100));
        Assert.Equal(momentum.Y + 35f, rocket.Momentum.Y, 3);
        Assert.Equal(momentum.X, rocket.Momentum.X, 3);
        // Position advances by the momentum held before this update (0.1 s × momentum.Y); the 35
        // added by gravity in this step does not enter it.
        Assert.Equal(position.Y + momentum.Y * 0.1f, rocket.Position.Y, 2);
        // 200 ms / 2000 ms = 0.1.
        Assert.Equal(0.1f, rocket.Age, 3);

        for (int i = 0; i < 16; i++)
        {
            system.Update(Step(100));
        }
        // 200 + 16 × 100 = 1800 ms, age 0.9, so the rocket is still live.
        Assert.Single(Active(fireworks));
        system.Update(Step(250));
        // 2050 ms passes the 2000 ms lifespan, so the rocket is retired.
        Assert.Empty(Active(fireworks));
    }

    [Fact]
    public void ModifiersShapeColourScaleAndMomentumOverAge()
    {
        ParticleSystem system = new ParticleSystem();
        Emitter trail = new Emitter(system, 5000);
        trail.ParticleLifespan = 250;
        trail.ParticleSpeed = 25f;
        trail.ApplyModifier(new ColorModifier(Color.Goldenrod, Color.Honeydew));
        // At 125 of 250 ms (age 0.5) the scale is halfway from 0.2 to 0, giving 0.1.
        trail.ApplyModifier(new ScaleModifier(0.2f, 0));
        Emitter ribbon = new Emitter(system, 400);
        // The four-argument form runs from Crimson to PowderBlue at sweep 0.4 and then on to
        // DarkBlue.
        ribbon.ApplyModifier(new ColorModifier(Color.Crimson, Color.PowderBlue, 0.4f, Color.DarkBlue));
        ribbon.ApplyModifier(new SineForceModifier(10f, 300f, Vector2.UnitY));
        ribbon.ApplyModifier(new OpacityModifier(1f, 0f));

        trail.Trigger(new Vector2(100f, 100f));
        ribbon.Trigger();
        system.Update(Step(125));

        Particle spark = Assert.Single(Active(trail));
        Assert.Equal(0.1f, spark.Scale, 2);
        // The red of Goldenrod is 218 and of Honeydew 240, and at age 0.5 the blend is their mean;
        // Z uses the blues, 32 and 240.
        Assert.Equal((218 + 240) / 2f / 255f, spark.Color.X, 2);
        Assert.Equal((32 + 240) / 2f / 255f, spark.Color.Z, 2);

        // The ribbon sets no lifespan, yet these assertions take its age after 400 ms to be 0.4,
        // that is, a 1000 ms span; opacity falls from 1 by the same 0.4.
        system.Update(Step(275));
        Particle band = Assert.Single(Active(ribbon));
        // At the sweep point the colour is the middle one.
        Assert.Equal(176 / 255f, band.Color.X, 3);
        Assert.Equal(0.6f, band.Opacity, 2);
        // Speed 0, so the momentum is only the sine force along Y over the two updates.
        float expected = 300f * ((float)Math.Sin(10 * 0.125) * 0.125f + (float)Math.Sin(10 * 0.4) * 0.275f);
        Assert.Equal(expected, band.Momentum.Y, 2);
        Assert.Equal(0f, band.Momentum.X);
    }

    [Fact]
    public void TrailFollowsFireworkAndExplosionBurstsWhereItDies()
    {
        ParticleSystem system = new ParticleSystem();
        SprayEmitter fireworks = Fireworks(system);
        Emitter trail = new Emitter(system, 5000);
        trail.ParticleLifespan = 250;
        // Triggers the trail at the rocket every 10 ms, so a 100 ms update gives 10 trail
        // particles, all still inside their 250 ms lifespan.
        trail.ApplyController(new TrailController(fireworks, 10));
        Emitter explosion = new Emitter(system, 5000);
        explosion.DischargeQuantity = 250;
        explosion.ParticleSpeed = 155f;
        explosion.ParticleSpeedRange = 300f;
        // Triggers the explosion, 250 particles at a time, where the rocket dies.
        explosion.ApplyController(new ExplosionController(fireworks));

        fireworks.Trigger();
        system.Update(Step(100));
        // One trigger per 10 ms, at the rocket as it is after its own update.
        Assert.Equal(10, Active(trail).Count);
        Assert.All(Active(trail), p => Assert.Equal(Active(fireworks)[0].Position, p.Position));

        Vector2 last = Vector2.Zero;
        // Thirty 100 ms steps cover more than the 2000 ms lifespan; last keeps the rocket's
        // position from just before the update that retires it.
        for (int i = 0; i < 30 && fireworks.FirstActiveParticle != null; i++)
        {
            Assert.Empty(Active(explosion));
            last = fireworks.FirstActiveParticle.Value.Position;
            system.Update(Step(100));
        }
        Assert.Null(fireworks.FirstActiveParticle);
        List<Particle> burst = Active(explosion);
        Assert.Equal(250, burst.Count);
        // The burst's mean position must lie within 30 px of that last rocket position on each
        // axis.
        Assert.InRange(burst.Average(p => p.Position.X), last.X - 30f, last.X + 30f);
        Assert.InRange(burst.Average(p => p.Position.Y), last.Y - 30f, last.Y + 30f);
    }

    [Fact]
    public void LineEmitterLaysItsLineAtANegativeAngleAndPastAFullTurn()
    {
        ParticleSystem system = new ParticleSystem();
        LineEmitter down = new LineEmitter(system, 50, 200f, -MathHelper.PiOver2);
        LineEmitter turned = new LineEmitter(system, 50, 200f, 0f);
        // 2π + π/2 is more than a full turn from 0, and the line must still end up upright, like
        // the one built at −π/2.
        turned.Rotate(MathHelper.TwoPi + MathHelper.PiOver2);
        foreach (LineEmitter line in new[] { down, turned })
        {
            line.Position = new Vector2(400f, 300f);
            line.DischargeQuantity = 50;
            line.Trigger();
        }
        // A 1 ms update, so particles are checked close to where they were laid.
        system.Update(Step(1));

        // Both lines stand upright through the emitter: X stays, Y spreads along the 200 px.
        foreach (LineEmitter line in new[] { down, turned })
        {
            List<Particle> particles = Active(line);
            Assert.All(particles, p => Assert.Equal(400f, p.Position.X, 1));
            // The 50 particles lie along a 200 px line, so their vertical spread must be at least
            // half its length and no more than the whole.
            Assert.InRange(particles.Max(p => p.Position.Y) - particles.Min(p => p.Position.Y), 100f, 200f);
        }
    }

    /// <summary>
    /// Records where each particle is born.
    /// </summary>
    private class BirthLog : Modifier
    {
        /// <summary>
        /// The X coordinate recorded is the trigger index i, so duplicates or gaps show up in the
        /// count and distinct count.
        /// </summary>
        public List<float> Births = new List<float>();

        public override void ProcessNewParticle(GameTime time, Particle particle)
        {
            Births.Add(particle.Position.X);
        }
    }

    [Fact]
    public void TriggersFromAnotherThreadAreEachEmittedOnceOnTheGameThread()
    {
        const int triggers = 100000;
        ParticleSystem system = new ParticleSystem();
        // A budget (and so a queue) for every trigger: none can be dropped for lack of room.
        Emitter emitter = new Emitter(system, triggers);
        // A 1 ms lifespan with 1 ms steps retires each particle at the next update.
        emitter.ParticleLifespan = 1;
        BirthLog log = new BirthLog();
        emitter.ApplyModifier(log);
        // An exception on the other thread would not fail the test by itself, so it is stored and
        // asserted on the test thread.
        Exception failure = null;
        Thread timer = new Thread(() =>
        {
            try
            {
                for (int i = 0; i < triggers; i++)
                {
                    // Stays close to the births, so that triggers and updates interleave; two
                    // updates always drain the queue, so lost triggers cannot stall the thread.
                    int seen = Volatile.Read(ref m_Frames);
                    // Example: at i = 1500 with 400 births, the thread yields until births catch
                    // up to within 1000 or until the loop has completed two more updates since
                    // seen.
                    while (i - log.Births.Count > 1000 && Volatile.Read(ref m_Frames) < seen + 2)
                    {
                        Thread.Yield();
                    }
                    emitter.Trigger(new Vector2(i, 0f));
                }
            }
            catch (Exception e)
            {
                failure = e;
            }
        });

        // The game thread keeps updating while the trigger thread runs.
        timer.Start();
        while (timer.IsAlive)
        {
            system.Update(Step(1));
            Interlocked.Increment(ref m_Frames);
        }
        // One last update emits triggers queued after the loop's final update.
        system.Update(Step(1));

        Assert.Null(failure);
        Assert.Equal(triggers, log.Births.Count);
        Assert.Equal(triggers, log.Births.Distinct().Count());
        // Each particle lives 1 ms, so every update retires what it emitted.
        Assert.Null(emitter.FirstActiveParticle);
    }

    [Fact]
    public void SystemDrawsEveryActiveParticleAndStopsEmittingOnceDisposed()
    {
        Demo360.CFramework game = DemoHost.Start();
        ParticleSystem system = new ParticleSystem();
        Emitter explosion = new Emitter(system, 5000);
        explosion.DischargeQuantity = 250;
        explosion.Trigger(new Vector2(400f, 300f));
        system.Update(Step(16));

        long drawn = Demo360.CFramework.GraphicsDevice.SpritesDrawn;
        system.Draw(Step(0));
        // Drawing costs one sprite per active particle: 250.
        Assert.Equal(250L, Demo360.CFramework.GraphicsDevice.SpritesDrawn - drawn);

        system.Dispose();
        explosion.Trigger();
        system.Update(Step(16));
        // The count stays at the 250 from before Dispose: the new trigger adds none, and the 16 ms
        // update retires none.
        Assert.Equal(250, Active(explosion).Count);
    }
}
