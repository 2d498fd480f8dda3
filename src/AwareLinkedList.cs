using System;
using System.Collections.Generic;

namespace HealthMonitor
{
    /// <summary>
    /// LinkedList with a movable current node. Next and Previous wrap around the ends, and every
    /// Add method moves the cursor to the node it inserts.
    /// </summary>
    class AwareLinkedList<T> : IDisposable
    {
        LinkedList<T> mainList;
        LinkedListNode<T> currentNode;

        bool disposed = false;


        public AwareLinkedList(LinkedList<T> orig)
        {
            mainList = orig;

            // For an empty list the cursor starts null.
            currentNode = mainList.First;
        }

        /// <summary>
        /// Dispose() clears the list passed to the constructor as well; the finalizer leaves it.
        /// After Dispose(), any member that touches the list throws NullReferenceException.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    // nul all fields
                    mainList.Clear();
                    mainList = null;
                    currentNode = null;
                }


                // set disposed
                disposed = true;

            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AwareLinkedList()
        {
            Dispose(false);
        }

        public T Next()
        {
            // Moves the current position to the next node then returns the current nodes value
            if (currentNode == null)
                return default(T);

            // With A, B, C and the cursor on C, Next returns A.
            currentNode = currentNode.Next;

            if (currentNode == null)
            {
                currentNode = mainList.First;
            }

            return currentNode.Value;
        }

        public T Current()
        {
            if (currentNode == null)
                return default(T);

            return currentNode.Value;
        }

        public T Previous()
        {
            if (currentNode == null)
                return default(T);

            // With A, B, C and the cursor on A, Previous returns C.
            currentNode = currentNode.Previous;

            if (currentNode == null)
            {
                currentNode = mainList.Last;
            }
            return currentNode.Value;
        }

        public void AddLast(T obj)
        {
            mainList.AddLast(obj);
            currentNode = mainList.Last;
        }

        public void AddFirst(T obj)
        {
            mainList.AddFirst(obj);
            currentNode = mainList.First;
        }

        public void AddBeforeCurrent(T obj)
        {
            if (currentNode != null)
            {
                mainList.AddBefore(currentNode, obj);
                currentNode = currentNode.Previous;
            }
            else
            {
                mainList.AddFirst(obj);
                currentNode = mainList.First;
            }
        }

        public void AddAfterCurrent(T obj)
        {
            if (currentNode != null)
            {
                mainList.AddAfter(currentNode, obj);
                currentNode = currentNode.Next;
            }
            else
            {
                mainList.AddLast(obj);
                currentNode = mainList.Last;
            }
        }

        /// <summary>
        /// Returns the live list; changes made through it do not move the cursor.
        /// </summary>
        public LinkedList<T> GetList()
        {
            return mainList;
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty list. A cursor on the removed node moves to
        /// the new end, or to null when the list empties.
        /// </summary>
        public void DeleteLast()
        {
            mainList.RemoveLast();
            if (currentNode != null && currentNode.List == null)
                currentNode = mainList.Last;
        }

        public void DeleteFirst()
        {
            mainList.RemoveFirst();
            if (currentNode != null && currentNode.List == null)
                currentNode = mainList.First;
        }

        /// <summary>
        /// The cursor steps back, or forward from the first node; it becomes null when the list
        /// empties. Does nothing while the cursor is null.
        /// </summary>
        public void DeleteCurrent()
        {
            LinkedListNode<T> removed = currentNode;
            currentNode = currentNode?.Previous ?? currentNode?.Next;
            if(removed != null)
                mainList.Remove(removed);
        }

        public int Count { get { return mainList.Count; } }
    }
}
