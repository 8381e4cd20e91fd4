using UnityEngine;

// Flashes colour of renderer between two values, using oscillations and -1/1 amplitude.
// Do not use for NGUI or will need another version using 2D sprites.

namespace Life 
{
    public class Flash : LifeBase 
    {
        Renderer _renderer;
        Material _material;
        Material[] _mats;
        Color _colourA, _colourB;
    
        public Flash(Renderer r, float duration, float oscillations, Color c, Material[] mats, int matIndex) 
        {
            _mats = mats;			// Do not use Renderer.Materials, which makes a new copy - that makes reference management horrible and destroys memory.
            _material = _mats[matIndex];
            // Captured once here so Restore can put back the colour held before flashing.
            _colourA = _material.GetColor("_Color");
            _colourB = c;
            _renderer = r;
            Start(null, duration, 1, oscillations);
        }
    
            public override bool Update(float elapsed) 
        {
                Elapsed += elapsed;
            float A = 1f;
            // A duration of zero or below skips the division and leaves A at 1.
            if (Duration > 0) A = Misc.H0(Elapsed / Duration);
            // With amplitude 1 the blend swings between 0 and 1, scaled by A: sin = 1 with A = 1
            // gives C = 1 (colour B), and sin = -1 gives C = 0 (colour A).
            float C = 0.5f*(1 + Amplitude*Mathf.Sin(Oscillations*Elapsed*Mathf.PI*2))*A;

            _material.color = Color.Lerp(_colourA, _colourB, C);
            _renderer.materials = _mats;
        
            return !Finished();
        }
    
        public override void Restore() 
        {	// Called from Life when finished Update returns false - restore to original value.
            base.Restore();
            _material.color = _colourA;
            _renderer.materials = _mats;
        }
    }
}
