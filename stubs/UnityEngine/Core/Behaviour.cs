// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled (OnEnable/OnDisable).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledFlag = true;
        internal bool enableCalled;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    Engine.EnabledChanged(this);
                }
            }
        }

        internal void SetEnabledRaw(bool value) => enabledFlag = value;

        internal override bool IsLive => enabledFlag && base.IsLive;
    }
}
