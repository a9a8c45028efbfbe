/*
 * Keeps values in a sorted, circular, doubly linked list built around a sentinel head node whose
 * key is null, ordered by the caller's less-or-equal delegate. Insert and InsertBefore scan
 * backward to find where a key belongs. Find scans forward from the head. In every scan, reaching
 * the sentinel, which is the node with a null Key, means no stored node matched.
 */
namespace LibTessDotNet
{
    public class Dict<TValue> where TValue : class
    {
        public delegate bool LessOrEqual(TValue lhs, TValue rhs);

        public class Node
        {
            internal Node _prev;
            internal Node _next;
            internal TValue _key;

            public TValue Key { get { return _key; } }
            public Node Prev { get { return _prev; } }
            public Node Next { get { return _next; } }
        }

        private Node _head;
        private LessOrEqual _leq;

        public Dict(LessOrEqual leq)
        {
            _leq = leq;

            // The sentinel starts linked to itself, so an empty dictionary has the head as both
            // neighbours. Its null key is what stops every scan, so a stored null key would also
            // stop scans at that node.
            _head = new Node();
            _head._key = null;
            _head._prev = _head;
            _head._next = _head;
        }

        public Node Insert(TValue key)
        {
            return InsertBefore(_head, key);
        }

        public Node InsertBefore(Node node, TValue key)
        {
            // Walks backward from node until it reaches a key that is less than or equal to the
            // new key, or the sentinel. Because equal keys stop the walk, a new key goes after
            // existing equal keys. For example, inserting 5 into 3,5,7 places it between the old 5
            // and 7.
            do
            {
                node = node._prev;
            } while (node._key != null && !_leq(node._key, key));

            var newNode = new Node();
            newNode._key = key;
            newNode._next = node._next;
            node._next._prev = newNode;
            newNode._prev = node;
            node._next = newNode;

            return newNode;
        }

        public Node Find(TValue key)
        {
            var node = _head;
            // Returns the first node, counting from the smallest, whose key is greater than or
            // equal to key by the delegate. If no node qualifies, it returns the head, whose Key
            // is null.
            do
            {
                node = node._next;
            } while (node._key != null && !_leq(key, node._key));

            return node;
        }

        public Node Min()
        {
            // When the dictionary is empty, this is the head itself, so Key is null.
            return _head._next;
        }

        public void Remove(Node node)
        {
            // Only the neighbours are relinked. The removed node keeps its own Prev and Next
            // links.
            node._next._prev = node._prev;
            node._prev._next = node._next;
        }
    }
}
