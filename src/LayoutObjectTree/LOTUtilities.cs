/*
 * Static helpers for the layout object tree: a cached icon lookup by object type, walks up and
 * down the WPF visual tree, and a bool-to-Visibility conversion. The icon lookup maps each
 * LayoutObjectType to an image resource and builds each BitmapImage once. The upward walk finds an
 * element's first ancestor of a given type. The downward walk searches breadth-first for the first
 * descendant of a given type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WindowsUI.LayoutObjectTree
{
    internal static class LOTUtilities
    {
        /// <summary>
        /// The cache is filled lazily, one entry per requested type, and entries are never removed.
        /// </summary>
        private static Dictionary<LayoutObjectType, BitmapImage> LayoutObjecTypeIconDictionary = new Dictionary<LayoutObjectType, BitmapImage>();
        public static ImageSource GetLayoutObjectTypeIcon(LayoutObjectType type)
        {
            BitmapImage cachedImage; //previously gotten, return that

            // A cache hit returns the same BitmapImage instance on every call, so all items of one
            // type share one image.
            if (LayoutObjecTypeIconDictionary.TryGetValue(type, out cachedImage))
            {
                return cachedImage;
            }

            string uriString;
            switch (type)
            {
                case LayoutObjectType.kTextType:
                    // These are relative pack URIs that name an image resource in the WindowsUI
                    // assembly.
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Text_24x24.png";
                    break;
                case LayoutObjectType.kGraphicType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Graphic_24x24.png";
                    break;
                case LayoutObjectType.kLineType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Line_24x24.png";
                    break;
                case LayoutObjectType.kRectType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Rectangle_24x24.png";
                    break;
                case LayoutObjectType.kRRectType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_RoundedRectangle_24x24.png";
                    break;
                case LayoutObjectType.kOvalType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Ellipse_24x24.png";
                    break;
                case LayoutObjectType.kGroupType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Group_24x24.png";
                    break;
                case LayoutObjectType.kPortalType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Portal_24x24.png";
                    break;
                case LayoutObjectType.kButtonType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Button_24x24.png";
                    break;
                case LayoutObjectType.kTabType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_TabControl_24x24.png";
                    break;
                case LayoutObjectType.kTabPanelType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_TabPanel_24x24.png";
                    break;
                case LayoutObjectType.kExternalType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_WebViewer_24x24.png";
                    break;
                case LayoutObjectType.kPopoverButtonType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_PopoverButton_24x24.png";
                    break;
                case LayoutObjectType.kPopoverType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_PopoverPanel_24x24.png";
                    break;
                case LayoutObjectType.kDotType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_DotControl_24x24.png";
                    break;
                case LayoutObjectType.kDotPanelType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_DotPanel_24x24.png";
                    break;
                case LayoutObjectType.kSegmentedBarType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_SegmentedBar_24x24.png";
                    break;
                case LayoutObjectType.kChartType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Chart_24x24.png";
                    break;
                case LayoutObjectType.kFieldType:
                // kFieldType and kFieldEditBoxType share one image path, but each gets its own
                // cache entry and BitmapImage.
                case LayoutObjectType.kFieldEditBoxType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldEditBox_24x24.png";
                    break;
                case LayoutObjectType.kFieldDropDownListType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldDropDownList_24x24.png";
                    break;
                case LayoutObjectType.kFieldPopUpMenuType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldPopupMenu_24x24.png";
                    break;
                case LayoutObjectType.kFieldCheckboxSetType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldCheckboxSet_24x24.png";
                    break;
                case LayoutObjectType.kFieldRadioButtonSetType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldRadioButtonSet_24x24.png";
                    break;
                case LayoutObjectType.kFieldDropDownCalendarType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldDropDownCalendar_24x24.png";
                    break;
                case LayoutObjectType.kFieldSecureTextType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldConcealedEditBox_24x24.png";
                    break;
                case LayoutObjectType.kFieldContainerType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_FieldContainer_24x24.png";
                    break;
                case LayoutObjectType.kGroupedButtonType:
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_GroupedButton_24x24.png";
                    break;
                default:
                    // Any enum value without a case above gets the unknown-type icon.
                    uriString = "/WindowsUI;component/LayoutObjectTree/Icons/Type_Unknown_24x24.png";
                    break;
            }
            
            //if not found in the dictionary then create a new bitmap image from the file we found
            BitmapImage newBitmapImage = new BitmapImage(new Uri(uriString, UriKind.Relative));
            // The key is known to be absent because TryGetValue above found no entry for this
            // type.
            LayoutObjecTypeIconDictionary.Add(type, newBitmapImage);
                
            return newBitmapImage;
        }

        //Useful for finding the visual parent
        public static T GetVisualParent<T>(DependencyObject child) where T : Visual
        {
            // Starting at the child itself means the child is returned when it already is a T.
            DependencyObject parent = child;
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            // Returns null when the walk reaches the root without finding a T.
            return parent as T;
        }

        public static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            // A fresh queue per call keeps separate searches from sharing state.
            return GetVisualChild<T>(parent, new System.Collections.Generic.Queue<DependencyObject>());
        }

        //Performs a breadth-first traversal of the visual tree
        private static T GetVisualChild<T>(DependencyObject parent, System.Collections.Generic.Queue<DependencyObject> queue) where T : Visual
        {
            // The starting element counts too: if it is a T, it is returned without looking at its
            // children.
            if (parent is T)
            {
                return parent as T;
            }
            else
            {
                // Each call tests one node, enqueues all its direct children, then recurses into
                // the oldest queued node, which gives level order. Example: for a root with
                // children A and B, where A has child C, the visit order is root, A, B, C, so a T
                // at B is found before one at C.
                for(int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    queue.Enqueue(child);
                }

                // An empty queue means every node was visited without a match, so null is
                // returned.
                if (queue.Count == 0)
                {
                    //Dequeue() throws InvalidOperationException when Queue is empty
                    return default(T);
                }
                else
                {
                    return GetVisualChild<T>(queue.Dequeue(), queue);
                }
            }
        }

        /// <summary>
        /// Returns Collapsed rather than Hidden, so a hidden element takes up no layout space.
        /// </summary>
        public static Visibility ConvertBoolToVisibility(bool shouldShow)
        {
            if (shouldShow)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
    }
}
