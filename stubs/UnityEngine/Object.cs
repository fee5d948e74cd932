// Stand-in for the Unity engine (not Unity's code): the base of every engine object.
// A destroyed object compares equal to null, as in the engine.
namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }

    public partial class Object
    {
        public HideFlags hideFlags;
        internal bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        /// Called once when the object is destroyed; components run their OnDestroy here.
        internal virtual void OnDestroyed() { }

        public static void DontDestroyOnLoad(Object obj) { }

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
    }
}
