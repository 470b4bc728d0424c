/*
 * Exposes the app's view models as properties and, outside design mode, registers navigation
 * routes for five scan tasks once per type. Some properties cache their instance, while others
 * build a new one on every read and keep it in a field that the matching Last property returns
 * without creating anything. ResetSearch and ClearServices drop cached instances so that the next
 * read builds fresh ones.
 */
using System;
using TS.MvvmLight;

namespace App
{
	public sealed class MainViewModel2 : TS.MvvmLight.BindBase
	{
		private global::MainViewModel2 _main;

		private DiskScanViewModel _scanDrive;

		private global::MenuGuideViewModel _menuGuide;

		private DiskScanViewModel2 _scan;

		private DiskExplorerViewModel _scanNas;

		private SearchResultViewModel _scanSearch;

		private CloudDiskViewModel _cloudDrive;

		private BurnPageViewModel _crashedPc;

		private NasViewModel _connectNas;

		private RepairViewModel2 _repairFile;

		private ToolsViewModel _toolBox;

		private FileScanViewModel _scaniCloud;

		private MirrorScanViewModel _createMirror;

		/// <summary>
		/// The static constructor runs once, before the type is first used; in the designer no
		/// routes are registered.
		/// </summary>
		static MainViewModel2()
		{
			if (!TS.MvvmLight.ViewModelBase.IsInDesignModeStatic)
			{
				RegisterRoutes();
			}
		}

		private static void RegisterRoutes()
		{
			// Each call maps a scan task to a URI built from a table string, and
			// RelativeOrAbsolute accepts either form.
			MainViewModel.Instance.ConfigureRoute(ScanTask.Scan, new Uri(StringTable.Get(2051051815), UriKind.RelativeOrAbsolute));
			MainViewModel.Instance.ConfigureRoute(ScanTask.ScanNAS, new Uri(StringTable.Get(2051051798), UriKind.RelativeOrAbsolute));
			MainViewModel.Instance.ConfigureRoute(ScanTask.ScaniCloud, new Uri(StringTable.Get(2051053250), UriKind.RelativeOrAbsolute));
			MainViewModel.Instance.ConfigureRoute(ScanTask.RepairFile, new Uri(StringTable.Get(2051053243), UriKind.RelativeOrAbsolute));
			MainViewModel.Instance.ConfigureRoute(ScanTask.CreateMirror, new Uri(StringTable.Get(2051053168), UriKind.RelativeOrAbsolute));
		}

		public global::MainViewModel2 Main => _main ?? (_main = new global::MainViewModel2());

		/// <summary>
		/// Returns null until ScanDirve has been read once, because it never creates an instance.
		/// </summary>
		public DiskScanViewModel LastScanDirve => _scanDrive;

		public DiskScanViewModel ScanDirve => _scanDrive ?? (_scanDrive = new DiskScanViewModel());

		public global::MenuGuideViewModel MenuGuide => _menuGuide ?? (_menuGuide = new global::MenuGuideViewModel());

		/// <summary>
		/// Unlike ScanDirve, every read creates a new instance and overwrites the field.
		/// </summary>
		public DiskScanViewModel2 Scan => _scan = new DiskScanViewModel2();

		public DiskExplorerViewModel ScanNAS => _scanNas = new DiskExplorerViewModel();

		public SearchResultViewModel LastScanSearch => _scanSearch;

		public SearchResultViewModel ScanSearch
		{
			get
			{
				return _scanSearch ?? (_scanSearch = new SearchResultViewModel());
			}
			set
			{
				_scanSearch = value;
			}
		}

		public CloudDiskViewModel LastCloudDrive => _cloudDrive;

		public CloudDiskViewModel CloudDrive => _cloudDrive = new CloudDiskViewModel();

		public BurnPageViewModel LastCrashedPC => _crashedPc;

		public BurnPageViewModel CrashedPC
		{
			get
			{
				return _crashedPc ?? (_crashedPc = new BurnPageViewModel());
			}
		}

		public NasViewModel ConnectNAS => _connectNas ?? (_connectNas = new NasViewModel());

		public RepairViewModel2 RepairFile => _repairFile = new RepairViewModel2();

		public ToolsViewModel ToolBox => _toolBox = new ToolsViewModel();

		public FileScanViewModel ScaniCloud => _scaniCloud = new FileScanViewModel();

		public MirrorScanViewModel CreateMirror => _createMirror = new MirrorScanViewModel();

		/// <summary>
		/// The next ScanSearch read creates a new instance, and LastScanSearch returns null until
		/// then.
		/// </summary>
		public void ResetSearch()
		{
			_scanSearch = null;
		}

		/// <summary>
		/// Leaves _main, _scanDrive, _menuGuide, _cloudDrive, _crashedPc, _connectNas and _toolBox
		/// in place.
		/// </summary>
		public void ClearServices()
		{
			_repairFile = null;
			_scan = null;
			_scanNas = null;
			_scanSearch = null;
			_scaniCloud = null;
			_createMirror = null;
		}
	}
}
