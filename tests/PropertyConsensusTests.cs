/*
 * Tests PropertyConsensus, which presents one descriptor's property across a selection of objects.
 * Setting ConsensusValue writes every object and raises PropertyValuesChanged with the old and new
 * values of each object. An UndoManager passed to Make records the edit as an undo step. Box
 * raises PropertyChanged only when a test calls Raise, which is how these tests fake a change made
 * outside the editor. EventArgsTests checks the size rule and the text format of the edit event
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Stingray.PropertyDescriptors.PropertyTypes;
using Stingray.ViewModel.Undo;
using Xunit;
using PropertyDescriptor = Stingray.PropertyDescriptors.PropertyDescriptor;

namespace Stingray.PropertyEditor.Tests
{
    internal class Transform
    {
        public int X { get; set; }
    }

    /// <summary>
    /// The setters raise nothing, so a test calls Raise after changing a value to make the
    /// consensus notice the change.
    /// </summary>
    internal class Box : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int Size { get; set; }
        public Transform Transform { get; set; } = new Transform();
        public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Differs from Box only in its type, which SizeDescriptor checks to pick a default of 10.
    /// </summary>
    internal class BigBox : Box
    {
    }

    /// <summary>
    /// A host's descriptor whose default depends on the object: 10 for a big box, else 1.
    /// </summary>
    internal class SizeDescriptor : PropertyDescriptor
    {
        public override object GetDefaultValue(object obj) => obj is BigBox ? 10 : 1;
    }

    public class PropertyConsensusTests
    {
        /// <summary>
        /// Builds a new descriptor on each read, so no test shares one with another.
        /// </summary>
        static PropertyDescriptor Size => new PropertyDescriptor { Name = "Size", Label = "Size" };

        /// <summary>
        /// Passes null for the view-state capture and restore callbacks.
        /// </summary>
        static PropertyConsensus Make(PropertyDescriptor descriptor, UndoManager undo_manager, params Box[] boxes)
            => PropertyConsensus.Make(undo_manager, descriptor, boxes.ToReadOnlyList<object>(), null, null);

        static int[] Sizes(Box[] boxes) => boxes.Select(b => b.Size).ToArray();

        [Fact]
        public void EditingAMultiSelectionSetsEveryObjectAndReportsEachValue()
        {
            var boxes = new[] { new Box { Size = 1 }, new Box { Size = 2 } };
            var consensus = Make(Size, null, boxes);
            PropertyValuesChangedEventArgs args = null;
            consensus.PropertyValuesChanged += (sender, e) => args = e;

            // Sizes 1 and 2 disagree, so there is no shared value.
            Assert.Null(consensus.ConsensusValue);
            consensus.ConsensusValue = 5;

            Assert.Equal(5, consensus.ConsensusValue);
            Assert.Equal(new[] { 5, 5 }, Sizes(boxes));
            Assert.Equal("Size", args.PropertyPath);
            // Old values are reported per object, in selection order.
            Assert.Equal(new object[] { 1, 2 }, args.OldValues);
            Assert.Equal(new object[] { 5, 5 }, args.NewValues);
        }

        [Fact]
        public void UndoRestoresOldValuesAndViewStateAndRedoAppliesTheEditAgain()
        {
            var undo_manager = new UndoManager();
            var boxes = new[] { new Box { Size = 1 }, new Box { Size = 2 } };
            object restored = null;
            // The capture callback joins the current sizes, so the "1,2" that undo hands back
            // shows that the state was taken before the edit.
            var consensus = PropertyConsensus.Make(
                undo_manager, Size, boxes.ToReadOnlyList<object>(),
                objects => string.Join(",", Sizes(boxes)), state => restored = state);

            consensus.ConsensusValue = 7;
            Assert.Equal("Change Size", undo_manager.UndoActionName);

            undo_manager.Undo();
            Assert.Equal(new[] { 1, 2 }, Sizes(boxes));
            Assert.Equal("1,2", restored);

            undo_manager.Redo();
            Assert.Equal(new[] { 7, 7 }, Sizes(boxes));
        }

        [Fact]
        public void ADragIsOneUndoStep()
        {
            var undo_manager = new UndoManager();
            var boxes = new[] { new Box { Size = 1 }, new Box { Size = 2 } };
            var consensus = Make(Size, undo_manager, boxes);

            // Both edits fall between start and completion and form one undo step, so a single
            // Undo goes back to 1, 2 and leaves no further step.
            consensus.OnManipulationStarted();
            consensus.ConsensusValue = 3;
            consensus.ConsensusValue = 4;
            consensus.OnManipulationCompleted();
            Assert.Equal(new[] { 4, 4 }, Sizes(boxes));

            undo_manager.Undo();
            Assert.Equal(new[] { 1, 2 }, Sizes(boxes));
            Assert.Null(undo_manager.UndoActionName);
        }

        [Fact]
        public void ChildPropertiesEditNestedValuesAndAreRebuiltWhenTheOwnerChanges()
        {
            // X is read at owner path "Transform", so an edit reports the combined path
            // "Transform.X"; ShouldRefreshConsensusWhenUpdated makes a change of Transform rebuild
            // the child properties.
            var transform = new PropertyDescriptor
            {
                Name = "Transform",
                ChildProperties = new[] { new PropertyDescriptor { Name = "X" } },
                ShouldRefreshConsensusWhenUpdated = true,
            };
            var boxes = new[] { new Box(), new Box { Transform = new Transform { X = 2 } } };
            var consensus = Make(transform, null, boxes);
            string edited_path = null;
            consensus.PropertyValuesChanged += (sender, e) => edited_path = e.PropertyPath;

            // X is 0 on the first box and 2 on the second, so the child has no shared value.
            Assert.Null(consensus.ChildProperties["X"].ConsensusValue);
            consensus.ChildProperties["X"].ConsensusValue = 3;
            Assert.Equal("Transform.X", edited_path);
            Assert.Equal(new[] { 3, 3 }, boxes.Select(b => b.Transform.X));

            var old_children = consensus.ChildProperties;
            var changed = new List<string>();
            consensus.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            var old_child_changed = false;
            old_children["X"].PropertyChanged += (sender, e) => old_child_changed = true;
            // Replacing the owner and raising its name should give a new child collection and a
            // ChildProperties change; the old child must then raise nothing.
            boxes[0].Transform = new Transform { X = 3 };
            boxes[0].Raise("Transform");
            Assert.Contains("ChildProperties", changed);
            Assert.NotSame(old_children, consensus.ChildProperties);
            boxes[0].Raise("X");
            Assert.False(old_child_changed);

            edited_path = null;
            // The rebuilt child still edits through the combined path.
            consensus.ChildProperties["X"].ConsensusValue = 4;
            Assert.Equal("Transform.X", edited_path);
        }

        [Fact]
        public void ChoiceOptionsAreOrderedByKey()
        {
            var shape = new ChoiceProperty
            {
                Name = "Shape",
                Options = new Dictionary<string, object> { { "Sphere", 2 }, { "Box", 1 } },
            };

            // The options are given as Sphere, then Box, and come back sorted by key.
            Assert.Equal(new[] { "Box", "Sphere" }, Make(shape, null, new Box()).ConsensusOptions.Select(o => o.Key));
        }

        [Fact]
        public void ResetSetsEachObjectToItsOwnDefaultAsOneUndoStep()
        {
            var undo_manager = new UndoManager();
            // The defaults are 1, 10 and 1, so only the first and third boxes differ from theirs.
            var boxes = new[] { new Box { Size = 5 }, new BigBox { Size = 10 }, new Box { Size = 3 } };
            var consensus = Make(new SizeDescriptor { Name = "Size", Label = "Size" }, undo_manager, boxes);

            // Reset is enabled while any object differs from its default, and disabled once all of
            // them match.
            Assert.True(consensus.ResetCommand.CanExecute(null));
            consensus.ResetCommand.Execute(null);
            Assert.Equal(new[] { 1, 10, 1 }, Sizes(boxes));
            Assert.False(consensus.ResetCommand.CanExecute(null));

            // One Undo restores all three sizes, so the reset was recorded as a single step.
            undo_manager.Undo();
            Assert.Equal(new[] { 5, 10, 3 }, Sizes(boxes));
        }

        [Fact]
        public void AnOutsideChangeOfThisPropertyRaisesConsensusValueChanged()
        {
            var box = new Box();
            var consensus = Make(Size, null, box);
            var changed = new List<string>();
            consensus.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // A change to another property name is ignored; only "Size" raises a ConsensusValue
            // change, and it raises it once.
            box.Raise("Transform");
            box.Raise("Size");

            Assert.Equal(new[] { "ConsensusValue" }, changed);
        }

        [Fact]
        public void SettingTheSharedValueAgainRaisesNothingAndAddsNoUndoStep()
        {
            var undo_manager = new UndoManager();
            var consensus = Make(Size, undo_manager, new Box { Size = 2 }, new Box { Size = 2 });
            var raised = false;
            consensus.PropertyValuesChanged += (sender, e) => raised = true;
            consensus.PropertyChanged += (sender, e) => raised = true;

            // Both boxes already hold 2, so nothing is written: no event is raised and no undo
            // step is added.
            consensus.ConsensusValue = 2;

            Assert.False(raised);
            Assert.Null(undo_manager.UndoActionName);
        }

        [Fact]
        public void ConsensusValueRefusesUnsetValue()
        {
            var consensus = Make(Size, null, new Box());

            // UnsetValue is refused with an ArgumentException rather than written to the objects.
            Assert.Throws<ArgumentException>(() => consensus.ConsensusValue = DependencyProperty.UnsetValue);
        }

        [Fact]
        public void ReadOnlyWhenTheDescriptorIsOrCannotEditSeveralObjects()
        {
            var read_only = new PropertyDescriptor { Name = "Size", IsReadOnly = true };
            var single_edit = new PropertyDescriptor { Name = "Size", IsMultiEditSupported = false };

            // A descriptor without multi-edit support is editable for one object but read-only
            // once two are selected.
            Assert.True(Make(read_only, null, new Box()).IsReadOnly);
            Assert.False(Make(single_edit, null, new Box()).IsReadOnly);
            Assert.True(Make(single_edit, null, new Box(), new Box()).IsReadOnly);
        }

        [Fact]
        public void CopyNeedsTheObjectsToAgree()
        {
            // Copy is enabled only when all the objects share one value: 1 and 2 disagree, while 2
            // and 2 agree.
            Assert.False(Make(Size, null, new Box { Size = 1 }, new Box { Size = 2 }).CopyCommand.CanExecute(null));
            Assert.True(Make(Size, null, new Box { Size = 2 }, new Box { Size = 2 }).CopyCommand.CanExecute(null));
        }
    }

    public class EventArgsTests
    {
        static ReadOnlyCollection<object> Values(params object[] values) => values.ToReadOnlyList();

        [Fact]
        public void PropertiesEditedRefusesCollectionsOfDifferentSizes()
        {
            // The last collection holds one value where the other two hold two.
            Assert.Throws<ArgumentException>(() => new PropertiesEditedEventArgs("Size", Values(1, 2), Values(1, 2), Values(3)));
        }

        [Fact]
        public void PropertyValuesChangedShowsOneValueASharedValueOrMany()
        {
            // One new value is shown as it is, and a null as "null"; values that are all equal are
            // shown once, and values that differ are shown as "(many)". The old values never
            // appear in the text.
            Assert.Equal("Size = 1", new PropertyValuesChangedEventArgs("Size", Values(0), Values(1)).ToString());
            Assert.Equal("Size = null", new PropertyValuesChangedEventArgs("Size", Values(0), Values(new object[] { null })).ToString());
            Assert.Equal("Size = 2", new PropertyValuesChangedEventArgs("Size", Values(0, 0), Values(2, 2)).ToString());
            Assert.Equal("Size = (many)", new PropertyValuesChangedEventArgs("Size", Values(0, 0), Values(1, 2)).ToString());
        }
    }
}
