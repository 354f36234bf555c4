/*
 * Runs a small console demonstration of editing one property across a selection. Three boxes with
 * differing values are wrapped in one PropertyConsensus per descriptor, and all of them share a
 * single UndoManager. The Size consensus is then set, undone, redone and reset, and the sizes are
 * printed after each step. Every consensus also prints its PropertyValuesChanged events, so an
 * edit prints a "changed" line besides the one Print writes.
 */
using System;
using System.Linq;
using Stingray;
using Stingray.PropertyDescriptors;
using Stingray.PropertyEditor;
using Stingray.ViewModel.Undo;

namespace Example
{
    class Box
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// A host's part: three boxes with mixed values, a descriptor per property, an undo manager,
    /// and one PropertyConsensus per descriptor.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            var boxes = new[]
            {
                new Box { Name = "a", Size = 1, Visible = true },
                new Box { Name = "b", Size = 2, Visible = true },
                new Box { Name = "c", Size = 3, Visible = false },
            };
            var descriptors = new[]
            {
                new PropertyDescriptor { Name = "Name", Label = "Name", DefaultValue = "box" },
                new PropertyDescriptor { Name = "Size", Label = "Size", DefaultValue = 1, Category = new PropertyCategory(1, "Layout") },
                new PropertyDescriptor { Name = "Visible", Label = "Visible", DefaultValue = true },
            };
            var undo_manager = new UndoManager();
            // Select keeps the descriptors' order, so consensus[1] below is the Size consensus;
            // the two nulls pass no view-state capture or restore.
            var consensus = descriptors
                .Select(d => PropertyConsensus.Make(undo_manager, d, boxes.ToReadOnlyList<object>(), null, null))
                .ToList();
            consensus.ForEach(c => c.PropertyValuesChanged += (sender, e) => Console.WriteLine("  changed: " + e));
            consensus.ForEach(c => Console.WriteLine(c));

            var size = consensus[1];
            void Print() => Console.WriteLine("  " + size + ", sizes " + string.Join(", ", boxes.Select(b => b.Size)));

            Console.WriteLine("Set Size to 10 on all three:");
            // The sizes start as 1, 2 and 3, so they disagree and the consensus value is null;
            // setting 10 writes all three boxes, giving 10, 10, 10.
            size.ConsensusValue = 10;
            Print();
            Console.WriteLine(undo_manager.UndoActionName + ", undone:");
            undo_manager.Undo();
            Print();
            Console.WriteLine("Redone:");
            undo_manager.Redo();
            Print();
            Console.WriteLine("Reset to the default:");
            // The descriptor's DefaultValue of 1 is written to each box, giving 1, 1, 1.
            size.ResetCommand.Execute(null);
            Print();
        }
    }
}
