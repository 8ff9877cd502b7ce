/*
 * Keeps linear undo and redo stacks of selections, where each entry records an item ID with its
 * category and subcategory. The top of undoList is the current selection and the entry beneath it
 * is what an undo returns to. A lone entry therefore acts as a baseline: undoing it leaves nothing
 * to select. DoUndo and DoRedo move entries between the two stacks, switch the desktop Undo and
 * Redo buttons, and pass the outgoing and incoming entries to
 * MobileUISelectionControl.UndoRedoUseSelection to apply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Bradaza;
using System.Linq;

namespace BradazaImplementationFramework
{
    public class UndoRedoControl
    {
        public class UndoRedoObject
        {
            public string ID;
            public BradazaImplementationEnums.Categories CatType;
            public BradazaImplementationEnums.SubCategories SubCatType;

            public UndoRedoObject(string id, BradazaImplementationEnums.Categories catType, BradazaImplementationEnums.SubCategories subCatType)
            {
                ID = id;
                CatType = catType;
                SubCatType = subCatType;
            }
        }

        public class SelectionItemUndo
        {            
            public SelectionItemUndo(UndoRedoObject oneToRemove, UndoRedoObject oneToSelect)
            {
                currentOneToRemove = oneToRemove;
                currentOneSelected = oneToSelect;                
            }
            
            public UndoRedoObject currentOneToRemove
            {
                get; set;
            }

            public UndoRedoObject currentOneSelected
            {
                get; set;
            }
        }

        static List<UndoRedoObject> undoList = new List<UndoRedoObject>();
        static List<UndoRedoObject> redoList = new List<UndoRedoObject>();
        
        /// <summary>
        /// When set, the next AddToUndoList call keeps the redo list, and that call clears the flag
        /// again.
        /// </summary>
        private static bool isInternalUndo = false;

        public static void ResetUndo()
        {
            redoList.Clear();
            undoList.Clear();
            BradazaImplementationDesktopUIControl.TurnUndoOn(false);
            BradazaImplementationDesktopUIControl.TurnRedoOn(false);
        }

        /// <summary>
        /// The first entry is treated as the starting selection, so only a second entry counts as a
        /// change.
        /// </summary>
        public static bool AreThereUnsavedChanges()
        {
            if (undoList.Count > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With undo [A, B, C], C moves to redo and B is passed as the selection to use, leaving
        /// [A, B]. With a single entry, that entry still moves to redo but the selection to use
        /// stays null. With no entries both are null, and the selection call still runs.
        /// </summary>
        public static void DoUndo(GameObject itemHolder, GameObject subCategoryHolder)
        {
            //Undo a piece

            UndoRedoObject currentOneToRemove = null;
            UndoRedoObject currentOneTouUse = null;

            if (undoList.Count > 1)
            {
                currentOneToRemove = undoList[undoList.Count - 1];
                currentOneTouUse = undoList[undoList.Count - 2];
                
                undoList.Remove(currentOneToRemove);
                redoList.Add(currentOneToRemove);
            }
            else if(undoList.Count > 0)
            {
                currentOneToRemove = undoList[undoList.Count - 1];

                undoList.Remove(currentOneToRemove);
                redoList.Add(currentOneToRemove);
            }

            if (undoList.Count < 2)
            {
                BradazaImplementationDesktopUIControl.TurnUndoOn(false);
            }
            // Redo is switched on only when this undo gave the redo list its first entry; later
            // undos find the button already on.
            if (redoList.Count == 1)
            {
                BradazaImplementationDesktopUIControl.TurnRedoOn(true);
            }

            MobileUISelectionControl.UndoRedoUseSelection(currentOneToRemove, currentOneTouUse, itemHolder, subCategoryHolder);
        }

        /// <summary>
        /// Pops the newest redo entry back onto the undo list and reselects it with nothing to
        /// remove. An empty redo list does nothing, not even the selection call.
        /// </summary>
        public static void DoRedo(GameObject itemHolder, GameObject subCategoryHolder)
        {
            UndoRedoObject currentOneToReadd = null;            

            if (redoList.Count > 0)
            {
                currentOneToReadd = redoList[redoList.Count - 1];
                
                redoList.Remove(currentOneToReadd);
                undoList.Add(currentOneToReadd);

                if(undoList.Count > 1)
                {
                    BradazaImplementationDesktopUIControl.TurnUndoOn(true);
                }
                if (redoList.Count == 0)
                {
                    BradazaImplementationDesktopUIControl.TurnRedoOn(false);
                }

                MobileUISelectionControl.UndoRedoUseSelection(null, currentOneToReadd, itemHolder, subCategoryHolder);
            }            
        }

        public static void AddToUndoList(SelectionItemObject selectionItem)
        {
            Debug.Log("Adding to undo list: " + selectionItem.ID);

            undoList.Add(new UndoRedoObject(selectionItem.ID, selectionItem.CategoryType, selectionItem.SubCategory)) ;
            if(undoList.Count > 1)
            {
                BradazaImplementationDesktopUIControl.TurnUndoOn(true);                
            }

            // A new selection made by the user invalidates the redo history, as in any linear
            // undo.
            if (!isInternalUndo)
            {
                if (redoList.Count > 0)
                {
                    redoList.Clear();
                    BradazaImplementationDesktopUIControl.TurnRedoOn(false);
                }
            }
            else
            {
                isInternalUndo = false;
            }
        }
    }
}
