using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace JSONEditor
{
    /// <summary>
    /// Sets up UndoRedoStack implementation & working for the view. 
    /// Stores the current state and a previous undo/redo or undo/redo state which is used for the current state
    /// 
    /// This is all done through static variables that allow each view to know which state it is using when re-rendering
    /// (at runtime) visual changes without replacing the undo/redo stack.
    /// </summary>
    class UndoRedoStack
    {
        #region variables & properties
        /// <summary>
        /// Static, so one undo and one redo state are shared by every view in the process.
        /// </summary>
        static bool undo = false;
        static bool redo = false;

        /// <summary>
        /// The undo command collection that is stored in the undo stack
        /// </summary>
        public static List<Command> undoObjectState { get; set; }
        /// <summary>
        /// The redo command collection that is stored in the redo stack
        /// </summary>
        public static List<Command> redoObjectState { get; set; }

        /// <summary>
        /// To determine whether the undo control should be enabled
        /// </summary>
        public static bool Undo
        {
            get
            {
                return undo;
            }
            set
            {
                // The colour is derived from this flag, so both are announced.
                undo = value;
                OnStaticPropertyChanged("Undo");
                OnStaticPropertyChanged("UndoControlColor");
            }
        }

        /// <summary>
        /// To determine whether the redo command can be performed. 
        /// I.e. enable or disable the undo control
        /// </summary>
        public static bool Redo
        {
            get
            {
                return redo;
            }
            set
            {
                // The colour is derived from this flag, so both are announced.
                redo = value;
                OnStaticPropertyChanged("Redo");
                OnStaticPropertyChanged("RedoControlColor");
            }
        }

        // Changes for undo and redo button
        public static string UndoControlColor
        {
            get
            {
                // The same black at full alpha (0xFF) when available and at alpha 0x44, about 27%,
                // when dimmed.
                if (Undo == true)
                {
                    return "#FF000000";
                }
                else
                {
                    return "#44000000";
                }
            }
        }
        public static string RedoControlColor
        {
            get
            {
                if (Redo == true)
                {
                    return "#FF000000";
                }
                else
                {
                    return "#44000000";
                }
            }
        }
        #endregion

        #region functions

        public static bool GetUndo()
        {
            // Same value as the Undo property.
            return Undo;
        }

        /// <summary>
        /// Adds a collection of commands to an undo state stack. 
        /// I.e. this is the previous state that has occured before the current state.
        /// 
        /// NB: To ensure that the undo stack does not undo to the same state just added, the redo stack is cleared
        /// </summary>
        /// <param name="commands">Collection of commands to add</param>
        public static void addToUndoStack(ObservableCollection<Command> commands)
        {
            // Create a new empty command collection
            undoObjectState = new List<JSONEditor.Command>();

            // Only one undo level is kept. A second call before undoing replaces the earlier
            // snapshot. Items are copied into a new list, so later changes to the source
            // collection do not alter the snapshot.
            foreach (Command command in commands)
                undoObjectState.Add(command);

            // Clear redo stack otherwise an infinite loop will occur
            redoObjectState = null;

            setUndoRedoVariables();
        }

        /// <summary>
        /// Adds a collection of commands to an undo state stack. 
        /// I.e. this is the previous state that has occured before the current state.
        /// 
        /// NB: To ensure that the undo stack does not undo to the same state just added, the redo stack is cleared
        /// </summary>
        /// <param name="commands">Collection of commands to add</param>
        public static void addToUndoStack(List<Command> commands)
        {
            // Create a new empty command collection
            undoObjectState = new List<JSONEditor.Command>();

            // Same as the ObservableCollection overload, for list callers.
            foreach (Command command in commands)
                undoObjectState.Add(command);

            // Clear redo stack otherwise an infinite loop will occur
            redoObjectState = null;

            setUndoRedoVariables();
        }

        /// <summary>
        /// Removes the current undo state creating a new undo stack with the undo state provided
        /// 
        /// The current state is stored in a redo stack if the undo command would to happen again
        /// </summary>
        /// <param name="currentCommandsBeforeUndo">The current command collection state to be pushed to the redo stack</param>
        public static ObservableCollection<Command> popFromUndoStack(ObservableCollection<Command> currentCommandsBeforeUndo)
        {
            // Must only be called when undoStackIsEmpty() is false, because a null snapshot throws
            // here.
            ObservableCollection<Command> oldStack = new ObservableCollection<JSONEditor.Command>();
            foreach (Command command in undoObjectState)
                oldStack.Add(command);

            // After one undo nothing is left to undo, and the pre-undo state becomes the only redo
            // state.
            undoObjectState = null;
            redoObjectState = new List<JSONEditor.Command>();

            foreach (Command command in currentCommandsBeforeUndo)
                redoObjectState.Add(command);

            setUndoRedoVariables();

            return oldStack;
        }

        /// <summary>
        /// Removes the current redo state creating a new redo stack with the redo state provided.
        /// 
        /// The current state is stored in an undo stack if the redo command would to happen again
        /// </summary>
        /// <param name="currentCommandsBeforeRedo">The current command collection state to be pushed to the undo stack</param>
        public static ObservableCollection<Command> popFromRedoStack(ObservableCollection<Command> currentCommandsBeforeRedo)
        {
            ObservableCollection<Command> oldStack = new ObservableCollection<JSONEditor.Command>();
            // Must only be called when redoStackIsEmpty() is false, because a null snapshot throws
            // here.
            foreach (Command command in redoObjectState)
                oldStack.Add(command);

            // After one redo nothing is left to redo, and the pre-redo state becomes the only undo
            // state.
            redoObjectState = null;
            undoObjectState = new List<JSONEditor.Command>();

            foreach (Command command in currentCommandsBeforeRedo)
                undoObjectState.Add(command);

            setUndoRedoVariables();

            return oldStack;
        }

        public static bool undoStackIsEmpty()
        {
            // Empty means null. A snapshot holding zero commands still counts as available.
            if (undoObjectState == null)
                return true;
            else
                return false;
        }

        public static bool redoStackIsEmpty()
        {
            if (redoObjectState == null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Determines undo and redo boolean variables that determine the visual display.
        /// 
        /// NB: To be called whenever the undo and redo variables need to be updated.
        /// </summary>
        public static void setUndoRedoVariables()
        {
            // The flags follow only whether each snapshot is null.
            if (undoObjectState == null)
                Undo = false;
            else
                Undo = true;

            if (redoObjectState == null)
                Redo = false;
            else
                Redo = true;
        }

        #endregion

        #region property changed code

        /// <summary>
        /// WPF binds to static properties through an event with this name. The sender is null
        /// because there is no instance.
        /// </summary>
        public static event System.EventHandler<System.ComponentModel.PropertyChangedEventArgs> StaticPropertyChanged;
        private static void OnStaticPropertyChanged(string propertyName)
        {
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        internal static void Clear()
        {
            // The flags are set to false directly, so the result does not depend on clearing the
            // states first.
            Undo = false;
            Redo = false;
            undoObjectState = null;
            redoObjectState = null;
        }
    }
}
