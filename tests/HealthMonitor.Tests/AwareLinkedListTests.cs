/*
 * Tests AwareLinkedList, which keeps a current node over a LinkedList. Next and Previous move that
 * node and wrap at either end, and each returns the new current value. The delete methods remove a
 * node and move the current node off any node they remove. An empty list gives null from every
 * move.
 */
using System.Collections.Generic;
using Xunit;

namespace HealthMonitor.Tests
{
    public class AwareLinkedListTests
    {
        /// <summary>
        /// The cursor starts on the first name, as the opening Previous in the next test shows by
        /// returning the last one.
        /// </summary>
        private static AwareLinkedList<string> Maps(params string[] names)
        {
            return new AwareLinkedList<string>(new LinkedList<string>(names));
        }

        [Fact]
        public void NextAndPreviousWrapAround()
        {
            AwareLinkedList<string> maps = Maps("A", "B", "C");

            // Starting on A, Previous wraps back to C, then four calls to Next return A, B, C and
            // A.
            Assert.Equal("C", maps.Previous());
            Assert.Equal("A", maps.Next());
            Assert.Equal("B", maps.Next());
            Assert.Equal("C", maps.Next());
            Assert.Equal("A", maps.Next());
        }

        [Fact]
        public void EmptyListHasNoCurrent()
        {
            AwareLinkedList<string> maps = Maps();

            Assert.Null(maps.Current());
            Assert.Null(maps.Next());
            Assert.Null(maps.Previous());
        }

        [Fact]
        public void DeleteCurrentRemovesItAndStepsBack()
        {
            AwareLinkedList<string> maps = Maps("A", "B", "C");
            // Next moves the cursor from A to B, so DeleteCurrent removes B and steps back to A,
            // not forward to C.
            maps.Next();

            maps.DeleteCurrent();

            Assert.Equal(new[] { "A", "C" }, maps.GetList());
            Assert.Equal("A", maps.Current());
        }

        [Fact]
        public void DeleteCurrentOnFirstOrOnlyNode()
        {
            AwareLinkedList<string> maps = Maps("A", "B");
            // With no node before A, the cursor goes to the new first node, B. Deleting the only
            // node leaves the cursor null, and the third call, on an empty list, must not throw.
            maps.DeleteCurrent();
            Assert.Equal(new[] { "B" }, maps.GetList());
            Assert.Equal("B", maps.Current());

            maps.DeleteCurrent();
            Assert.Empty(maps.GetList());
            Assert.Null(maps.Current());
            maps.DeleteCurrent();
        }

        [Fact]
        public void DeleteLastOrFirstMovesCursorOffTheRemovedNode()
        {
            AwareLinkedList<string> maps = Maps("A", "B", "C");
            // Previous puts the cursor on C, the node DeleteLast removes, so it moves to B. Next,
            // Previous reaches A, DeleteFirst removes A, and the cursor lands on B again.
            maps.Previous();
            maps.DeleteLast();
            Assert.Equal("B", maps.Current());

            maps.Previous();
            maps.DeleteFirst();
            Assert.Equal("B", maps.Current());

            maps.DeleteLast();
            Assert.Null(maps.Next());
        }

        [Fact]
        public void FinalizerLeavesTheCallersList()
        {
            LinkedList<string> names = new LinkedList<string>(new[] { "A" });
            // Dispose(false), the finalizer's path, must leave the LinkedList passed in with its
            // items.
            new AwareLinkedList<string>(names).Dispose(false);
            Assert.Equal(new[] { "A" }, names);
        }
    }
}
