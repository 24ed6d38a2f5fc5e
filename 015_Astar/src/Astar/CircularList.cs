namespace AlvoVel
{
    /// <summary>
    /// A list of fixed capacity that, once full, reuses its oldest slot: index 0 is the oldest item.
    /// </summary>
    public class CircularList<T>
    {
        private readonly T[] items;
        private int first;

        public CircularList(int capacity)
        {
            items = new T[capacity];
        }

        public int Capacity => items.Length;
        public int Count { get; private set; }
        public T this[int index] => items[(first + index) % items.Length];

        public void Push(T item)
        {
            if (Count < items.Length)
            {
                items[(first + Count++) % items.Length] = item;
                return;
            }
            items[first] = item;
            first = (first + 1) % items.Length;
        }

        /// <summary>
        /// When full, makes the oldest slot the newest and returns its item to be reused.
        /// </summary>
        public T PushAndGet()
        {
            if (Count < items.Length) return items[(first + Count++) % items.Length];
            var item = items[first];
            first = (first + 1) % items.Length;
            return item;
        }

        public void Clear()
        {
            System.Array.Clear(items, 0, items.Length);
            first = 0;
            Count = 0;
        }
    }
}
