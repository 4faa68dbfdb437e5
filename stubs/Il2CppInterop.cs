// Stand-in for Il2CppInterop and the Il2CppSystem types it wraps: arrays, strings and actions of the IL2CPP runtime.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppArrayBase<T>
    {
        internal readonly T[] items;

        protected Il2CppArrayBase(T[] items) => this.items = items;

        public int Length => items.Length;

        public T this[int index] { get => items[index]; set => items[index] = value; }
    }

    public class Il2CppStructArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppStructArray(long size) : base(new T[size]) { }

        private Il2CppStructArray(T[] items) : base(items) { }

        /// <summary>
        /// Like the reference array's conversion, this wraps the given array itself, so writes show
        /// in it, whereas Il2CppInterop copies the elements into a new IL2CPP array.
        /// </summary>
        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }

    public class Il2CppReferenceArray<T> : Il2CppArrayBase<T>
    {
        public Il2CppReferenceArray(long size) : base(new T[size]) { }

        private Il2CppReferenceArray(T[] items) : base(items) { }

        public static implicit operator Il2CppReferenceArray<T>(T[] items) => new(items);
    }
}

namespace Il2CppSystem
{
    public class String
    {
        private readonly string value;

        private String(string value) => this.value = value;

        public static implicit operator String(string value) => new(value);

        public static implicit operator string(String value) => value.value;
    }

    public class Action
    {
        private readonly System.Action action;

        private Action(System.Action action) => this.action = action;

        public static implicit operator Action(System.Action action) => new(action);

        public static Action operator +(Action a, Action b) => new(a?.action + b?.action);

        public void Invoke() => action?.Invoke();
    }
}
