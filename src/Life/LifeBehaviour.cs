/*
 * Provides transform animations that run for a set duration and then put the transform back.
 * LifeBase.Start records the transform's rest position, rotation and scale plus the duration,
 * amplitude and oscillation count. Each subclass's Update adds the frame time, writes an offset
 * from the rest state and returns false once the duration has passed. At that point Finished
 * restores the rest state and calls OnFinished. Start must run before Update, since Update uses
 * the stored transform.
 */
using EB;
using UnityEngine;

namespace Life
{
    public abstract class LifeBase : ILifeFn
    {
        protected Vector3 RestPos { get; set; }
        protected Quaternion RestRot { get; set; }
        protected Vector3 RestScale { get; set; }
        protected float Duration { get; set; }
        protected float Amplitude { get; set; }
        protected float Oscillations { get; set; }
        protected float Elapsed { get; set; }
        protected Transform Transform { get; set; }

        public virtual void Start(Transform t, float duration, float amplitude, float oscillations)
        {
            Remember(t);
            Duration = duration;
            Amplitude = amplitude;
            Oscillations = oscillations;
            Elapsed = 0.0f;
        }

        protected virtual void OnFinished()
        {
        }

        protected void Remember(Transform t)
        {
            // A null transform keeps any previously remembered rest state and transform.
            if (t != null)
            {
                RestPos = t.position;
                RestRot = t.rotation;
                RestScale = t.localScale;
                Transform = t;
            }
        }

        public virtual void Restore()
        {
            if (Transform != null)
            {
                Transform.position = RestPos;
                Transform.rotation = RestRot;
                Transform.localScale = RestScale;
            }
        }

        protected bool Finished()
        {
            // A duration of zero or less never finishes, so the effect keeps running and Restore
            // is not reached from here.
            if (Duration > 0.0f && Elapsed >= Duration)
            {
                Restore();

                OnFinished();
                return true;
            }
            return false;
        }

        public abstract bool Update(float elapsed);
    }

    public class JumpingBean : LifeBase
    {
        Vector3 _vel;
    
        public override bool Update(float elapsed)
        {
            // The absolute sine keeps the hop above the rest position; its argument runs from 0 to
            // Oscillations times pi over the duration, so Oscillations 3 gives three hops, each
            // scaled by the Misc.H0 factor of the elapsed fraction.
            Elapsed += elapsed;

             // Generate a parameter Tau to control amplitude
            float f = Misc.H0(Elapsed / Duration);

            // Create the periodic portion of the motion
            float dy = Amplitude * Mathf.Abs(Mathf.Sin(Oscillations * Elapsed * Mathf.PI / Duration)) * f;

            Transform.position = RestPos + new Vector3(0.0f, dy, 0.0f);

            return !Finished();
        }
    }

    public class WobblyScale : LifeBase
    {
        public override bool Update(float elapsed)
        {
            Elapsed += elapsed;
            // Here Oscillations counts cycles per second of elapsed time, not per duration;
            // amplitude 0.2 swings the scale between 0.8 and 1.2 times rest before the H0 factor
            // applies.
            float f = 1.0f + Amplitude * (Mathf.Sin(Oscillations * Elapsed * Mathf.PI * 2) * Misc.H0(Elapsed / Duration));
            Transform.localScale = RestScale * f;
            return !Finished();
        }
    }
    
    public class Shiver : LifeBase
    {
        public override bool Update(float elapsed)
        {
            Elapsed += elapsed;
            // The swing is an angle in degrees about Y, applied on top of the rest rotation.
            float f = Amplitude * Mathf.Sin(Oscillations * Elapsed * Mathf.PI * 2) * Misc.H0(Elapsed / Duration);
            Transform.rotation = RestRot * Quaternion.Euler(0.0f, f, 0.0f);
            return !Finished();
        }
    }
}
