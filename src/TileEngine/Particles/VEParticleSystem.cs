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

	    public bool IsBusy
	    {
	        get { return _koWorkers != null && _koWorkers.Any(w => w.IsWorking); }
	    }

		public void Disable()
		{
			// With workers null, Add hands callers a dummy particle instead of queueing.
			_maxParticles = 1;
			if (_koWorkers != null)
				Stop();
			_koWorkers = null;
		}
		
		public void Initialize(Map map, int maxParticles)
		{
			_maxParticles = maxParticles;
			if (_koWorkers != null)
				Stop();
			CreateWorkers(map, maxParticles);
		}
		private void Initialize()
		{
			_material = Resources.Load<Material>("Effects/TEParticles/TEParticles");
		}
		
		public void Add(AddParticleHandler action)
		{
			if (_koWorkers == null)
			{
				// Keeps callers working while disabled; the dummy is never drawn.
				action(ref _dummyParticle);
				return;
			}
			
			_koWorkers[_currentWorker].EmitParticle(action);
			
			_currentWorker = (_currentWorker + 1) % _koWorkers.Length;
		}
		
		private void CreateWorkers(Map map, int maxParticles)
		{
			_maxParticles = maxParticles;
			int processorCount = Mathf.Min(4, Mathf.Max(1, SystemInfo.processorCount - 2));
			// Each worker gets an equal share; the remainder of the division is dropped.
			int splits = maxParticles / processorCount;
            
			_koWorkers = new ParticleSystemHandler[processorCount];
			for (int i = 0; i < _koWorkers.Length; i++)
			{
				_koWorkers[i] = new ParticleSystemHandler(map, splits);
			}
		}
		
		public void Stop()
		{
			// Lets any update in flight complete before workers stop.
			FinishUpdate();
			
			foreach (var t in _koWorkers)
			{
				t.Stop();
			}
		}
		
		public void StartUpdate()
		{
			if (_koWorkers == null)
				return;
			
			if (_inUpdate)
				return;
			
			_inUpdate = true;
			
			foreach (var t in _koWorkers)
			{
				t.StartWork();
			}
		}
		
		public void FinishUpdate()
		{
			
			if (!_inUpdate)
				return;
			_inUpdate = false;
			_liveSplatterCount = 0;
			
			foreach (var t in _koWorkers)
			{
				t.FinishWork();
                _liveSplatterCount += t.liveSplatterCount;
			}
			foreach (var t in _koWorkers)
			{
			    // Empty meshes are skipped rather than drawn.
			    if (t.mesh.vertexCount <= 0) continue;
				Graphics.DrawMesh(t.mesh, Matrix4x4.identity, _material, 12, Camera.main, 0, null, true, true);
			}
		}

		private Particle _dummyParticle;
		private Material _material;
		private ParticleSystemHandler[] _koWorkers;
		private int _currentWorker;
		private int _maxParticles;
		private bool _inUpdate;
		private int _liveSplatterCount;

	}
}
