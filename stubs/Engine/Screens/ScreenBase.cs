// Stand-in for the game's TaleWorlds.Engine.Screens, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;

namespace TaleWorlds.Engine.Screens
{
    /// <summary>
    /// A screen on ScreenManager's stack: initialized when pushed, ticked each frame while it is on top,
    /// deactivated when covered or popped, finalized when popped.
    /// </summary>
    public abstract class ScreenBase
    {
        private readonly List<ScreenLayer> _layers = new List<ScreenLayer>();

        public IReadOnlyList<ScreenLayer> Layers => _layers;

        public bool IsActive { get; private set; }

        public void AddLayer(ScreenLayer layer)
        {
            if (!_layers.Contains(layer))
            {
                _layers.Add(layer);
            }
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnFinalize()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnFrameTick(float dt)
        {
        }

        internal void HandleInitialize() => OnInitialize();

        internal void HandleActivate() => IsActive = true;

        internal void HandleDeactivate()
        {
            if (IsActive)
            {
                IsActive = false;
                OnDeactivate();
            }
        }

        internal void HandleFinalize() => OnFinalize();

        internal void FrameTick(float dt) => OnFrameTick(dt);
    }
}
