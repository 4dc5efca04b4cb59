/*
 * Spreads particle emission over several ParticleSystemHandler workers and draws their meshes.
 * Until Initialize(map, maxParticles) creates workers, or after Disable drops them, Add runs the
 * emit action on a single dummy particle, so callers need no checks. StartUpdate starts every
 * worker, and FinishUpdate waits for each, sums their live splatter and draws each non-empty mesh
 * with one shared material.
 */
using System.Linq;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.TileEngine.Particles;

namespace TileEngine.Particles
{
	/// <summary>
	/// Particle system that spreads add actions round-robin over ParticleSystemHandler instances and draws
	/// their meshes.
	/// </summary>
	public class VEParticleSystem
	{
		public VEParticleSystem()
		{
			this.Initialize();
		}

	    public int MaxParticles { get { return _maxParticles; } }

        public int LiveSplatter
        {
            get { return _liveSplatterCount; }
        }

	    /// <summary>
	    /// True while any worker reports it is still working. False when there are no workers.
	    /// </summary>
	    public bool IsBusy
	    {
	        get { return _workers != null && _workers.Any(w => w.IsWorking); }
	    }

		/// <summary>
		/// After this MaxParticles reports 1 and Add falls back to the dummy particle. Workers are
		/// stopped before the array is dropped.
		/// </summary>
		public void Disable()
		{
			_maxParticles = 1;
			if (_workers != null)
				Stop();
			_workers = null;
		}
		
		/// <summary>
		/// Any existing workers are stopped, which also finishes an update still in progress,
		/// before new ones replace them.
		/// </summary>
		public void Initialize(Map map, int maxParticles)
		{
			_maxParticles = maxParticles;
			if (_workers != null)
				Stop();
			CreateWorkers(map, maxParticles);
		}
		private void Initialize()
		{
			_material = Resources.Load<Material>("Effects/TEParticles/TEParticles");
		}
		
		public void Add(AddParticleHandler action)
		{
			if (_workers == null)
			{
				action(ref _dummyParticle);
				return;
			}
			
			// Round-robin: with 3 workers, successive adds go to workers 0, 1, 2, 0.
			_workers[_currentWorker].EmitParticle(action);
			
			_currentWorker = (_currentWorker + 1) % _workers.Length;
		}
		
		private void CreateWorkers(Map map, int maxParticles)
		{
			_maxParticles = maxParticles;
			int workerCount = Mathf.Min(4, Mathf.Max(1, SystemInfo.processorCount - 2));
			// Integer division drops the remainder, so 1000 particles over 3 workers give 333
			// each, 999 in total.
			int particlesPerWorker = maxParticles / workerCount;
            
			_workers = new ParticleSystemHandler[workerCount];
			for (int i = 0; i < _workers.Length; i++)
			{
				_workers[i] = new ParticleSystemHandler(map, particlesPerWorker);
			}
		}
		
		public void Stop()
		{
			// Finishes any in-flight update first, so no worker is stopped mid-frame.
			FinishUpdate();
			
			foreach (var t in _workers)
			{
				t.Stop();
			}
		}
		
		public void StartUpdate()
		{
			if (_workers == null)
				return;
			
			if (_inUpdate)
				return;
			
			_inUpdate = true;
			
			foreach (var t in _workers)
			{
				t.StartWork();
			}
		}
		
		public void FinishUpdate()
		{
			
			// Only acts after a StartUpdate, so an extra call is harmless.
			if (!_inUpdate)
				return;
			_inUpdate = false;
			_liveSplatterCount = 0;
			
			foreach (var t in _workers)
			{
				t.FinishWork();
                _liveSplatterCount += t.liveSplatterCount;
			}
			foreach (var t in _workers)
			{
			    // Workers with no vertices this frame are not drawn.
			    if (t.mesh.vertexCount <= 0) continue;
				Graphics.DrawMesh(t.mesh, Matrix4x4.identity, _material, 12, Camera.main, 0, null, true, true);
			}
		}

		private Particle _dummyParticle;
		private Material _material;
		private ParticleSystemHandler[] _workers;
		private int _currentWorker;
		private int _maxParticles;
		private bool _inUpdate;
		private int _liveSplatterCount;

	}
}
