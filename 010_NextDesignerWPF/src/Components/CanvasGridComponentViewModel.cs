/*
 * Keeps a bindable collection of canvas view models and a canvas reference exposed through a
 * generated observable property. Draw swaps in a fresh two-item collection, announces the change,
 * and then renders a sample scene from the dummy physical model into the first item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NextDesignerConnector.DataModels;
using NextDesignerGeometry.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
#pragma warning disable

	[ObservableObject]
	public  partial class CanvasGridComponentViewModel 
	{
		[ObservableProperty]
		private Canvas _canvasViewController;
		public  ObservableCollection<CanvasComponentViewModel> CanvasItems { get; set; }
		public CanvasGridComponentViewModel()
		{
			// Starts empty so that bindings see a non-null collection before Draw runs.
			CanvasItems = new ObservableCollection<CanvasComponentViewModel>();
			
		}
		public void Draw()
		{
			ObservableCollection<CanvasComponentViewModel> list = new ObservableCollection<CanvasComponentViewModel>();
			CanvasComponentViewModel compVm = new CanvasComponentViewModel();
			compVm.DrawDummyData();
			compVm.DrawDummyData();
			list.Add(compVm);
			list.Add(new CanvasComponentViewModel());
			// Replacing the collection instance raises a change notification for CanvasItems, so
			// views bound to it pick up the new collection.
			CanvasItems = list;
			OnPropertyChanged(nameof(CanvasItems));
			// First() is compVm because it was added first. It receives the scene built by
			// converting the dummy model with ToElementScene.
			CanvasItems.First().Draw(NextDesignerConnector.DataModels.DummyPhysicalModel.CreateWith3ParcelsAnd1Rail().ToElementScene());
		}
	}
}
