/*
 * Links a popover to a server picker. The model stores the delegate and the server picker model
 * and gives the base the owner rectangle and an upward arrow. The view casts its model back, hands
 * the picker model to its ServerPicker child and turns off local and favorite hosts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
	public class ServerPickerPopoverModel : BasicPopoverManagedModel
	{
		public ServerPickerPopoverModel(ServerPickerPopoverInterface popoverDelegate, Rect ownerRect, IServerPickerManagedModel serverPickerModel) : base("", ownerRect, PopoverDirection.kPopoverArrowUp)
		{
			mServerPickerModel = serverPickerModel;
			mPopoverDelegate = popoverDelegate;
		}

		/// <summary>
		/// This requires the delegate to be a NewTemplateDialogUI, because any other type leaves
		/// the cast null and the call throws.
		/// </summary>
		public override void OnPopoverClosed()
		{
			bool escapePressed = Keyboard.IsKeyDown(Key.Escape);

			(mPopoverDelegate as NewTemplateDialogUI).ResetPopover();
		}

		public IServerPickerManagedModel mServerPickerModel;
		ServerPickerPopoverInterface mPopoverDelegate;
	}

	/// <summary>
	/// Interaction logic for ServerPickerPopover.xaml
	/// </summary>
	public partial class ServerPickerPopover : UserControl
	{
		/// <summary>
		/// The model must be a ServerPickerPopoverModel. InitializeComponent has to run first so
		/// that ServerPicker exists.
		/// </summary>
		public ServerPickerPopover(IPopoverManagedModel model)
		{
			mModel = model as ServerPickerPopoverModel;
			InitializeComponent();			
			ServerPicker.ServerPickerController = (model as ServerPickerPopoverModel).mServerPickerModel;
			ServerPicker.ServerPickerController.SetWantsLocalAndFavoriteHosts(false);
		}

		ServerPickerPopoverModel mModel;
	}
}
