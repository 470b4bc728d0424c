/*
 * View model for a feedback window. The user picks a QualityRating, ticks options in the list for
 * that rating, and may type a reason. Submit reports these as one analytics event on a background
 * task. Both commands clear EnableSubmit first and call Closed once their task has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TS.MvvmLight;
using TS.MvvmLight.Command;

namespace App
{
	public sealed class FeedbackViewModel : ViewModelBase
	{
		private QualityRating _researchType;
		/// <summary>
		/// 研究类型
		/// </summary>
		public QualityRating ResearchType
		{
			get
			{
				return _researchType;
			}
			set
			{
				if (_researchType == value)
				{
					return;
				}

				_researchType = value;
				RaisePropertyChanged("ResearchType");
			}
		}

		/// <summary>
		/// Each rating has its own fixed option list, and Submit reads only the list matching
		/// ResearchType.
		/// </summary>
		private List<SelectedOptionBind> _greats = new List<SelectedOptionBind>
		{
			new SelectedOptionBind{ Option = ProductHint.G_Recovery },
			new SelectedOptionBind{ Option = ProductHint.G_Easy },
			new SelectedOptionBind{ Option = ProductHint.G_Price }
		};
		/// <summary>
		/// 优点
		/// </summary>
		public List<SelectedOptionBind> Greats
		{
			get
			{
				return _greats;
			}
			set
			{
				if (_greats == value)
				{
					return;
				}

				_greats = value;
				RaisePropertyChanged("Greats");
			}
		}

		private List<SelectedOptionBind> _okays = new List<SelectedOptionBind>
		{
			new SelectedOptionBind{ Option = ProductHint.O_HardtoFind },
			new SelectedOptionBind{ Option = ProductHint.O_Missing },
			new SelectedOptionBind{ Option = ProductHint.O_Price }
		};
		/// <summary>
		/// 还好
		/// </summary>
		public List<SelectedOptionBind> Okays
		{
			get
			{
				return _okays;
			}
			set
			{
				if (_okays == value)
				{
					return;
				}

				_okays = value;
				RaisePropertyChanged("Okays");
			}
		}

		private List<SelectedOptionBind> _bads = new List<SelectedOptionBind>
		{
			new SelectedOptionBind{ Option = ProductHint.B_CantFind },
			new SelectedOptionBind{ Option = ProductHint.B_CantOpen },
			new SelectedOptionBind{ Option = ProductHint.B_Price }
		};
		/// <summary>
		/// 意见
		/// </summary>
		public List<SelectedOptionBind> Bads
		{
			get
			{
				return _bads;
			}
			set
			{
				if (_bads == value)
				{
					return;
				}

				_bads = value;
				RaisePropertyChanged("Bads");
			}
		}

		private string _otherReason = "";
		/// <summary>
		/// 其他理由
		/// </summary>
		public string OtherReason
		{
			get
			{
				return _otherReason;
			}
			set
			{
				if (_otherReason == value)
				{
					return;
				}

				_otherReason = value;
				RaisePropertyChanged("OtherReason");
			}
		}

		private bool _enableSubmit = true;
		/// <summary>
		/// 提交按钮激活状态
		/// </summary>
		public bool EnableSubmit
		{
			get
			{
				return _enableSubmit;
			}
			set
			{
				if (_enableSubmit == value)
				{
					return;
				}

				_enableSubmit = value;
				RaisePropertyChanged("EnableSubmit");
			}
		}

		private Action _closed;
		/// <summary>
		/// 关闭窗口
		/// </summary>
		public Action Closed
		{
			get { return _closed; }
			set { _closed = value; }
		}

		/// <summary>
		/// 提交命令
		/// </summary>
		public DelegateCommand ExecuteSubmit
		{
			// Each get builds a new command around Submit.
			get { return new DelegateCommand(Submit); }
		}
		/// <summary>
		/// 关闭窗口命令
		/// </summary>
		public DelegateCommand ExecuteWindowClosed
		{
			get { return new DelegateCommand(WindowClosed); }
		}

		/// <summary>
		/// 关闭窗口（后台线程）
		/// </summary>
		private void WindowClosed()
		{
			EnableSubmit = false;
			// The task does nothing and only schedules Closed. ConfigureAwait(true) makes the
			// continuation capture the current synchronization context, so when called from the UI
			// thread Closed runs back on it.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
			}, System.Threading.Tasks.TaskCreationOptions.PreferFairness).ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
			{
				Closed?.Invoke();
			});
		}

		/// <summary>
		/// 提交（后台线程）
		/// </summary>
		private void Submit()
		{

			EnableSubmit = false;
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				try
				{
					List<SelectedOptionBind> options = null;
					// A rating other than the three listed leaves options null, so the Option
					// field is sent empty.
					switch (ResearchType)
					{
						case QualityRating.Great:
							options = Greats;
							break;

						case QualityRating.Okay:
							options = Okays;
							break;

						case QualityRating.Bad:
							options = Bads;
							break;
					}

					var selectedResult = new System.Text.StringBuilder();
					if (options != null)
					{
						foreach (var c in options.Where(c=>c.IsSelected))
						{
							// Each selected option is followed by a comma; the trailing comma is
							// trimmed below, so picking A and B sends "A,B".
							selectedResult.Append(string.Format("{0},", c.Option));
						}
					}

					var param = new System.Collections.Generic.Dictionary<string, string>();
					param.Add("Type", string.Format("{0}", ResearchType));
					param.Add("Option", selectedResult.ToString().TrimEnd(','));
					// A blank reason is sent as the literal text "null" rather than an empty
					// string.
					param.Add("Reason", string.IsNullOrWhiteSpace(OtherReason) ? "null" : OtherReason);

					AnalyticsReporter.ReportCoreEvent(OperationKind.Default, EventLevel.Info, 0, EventCategory.UserResearch, AnalyticsEvent.ResearchSubmit, param);
					// Delays Closed by one second after the report call returns.
					System.Threading.Thread.Sleep(1000);
				}
				catch
				{
					// ignored
				}
			}, System.Threading.Tasks.TaskCreationOptions.PreferFairness).ConfigureAwait(true).GetAwaiter().OnCompleted(() =>
			{
				// Also runs when reporting threw, because the catch above swallows the exception.
				Closed?.Invoke();
			});

		}
	}
}
