using System.Collections.Generic;
using Davinci.Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Zalriro
{
	/// <summary>
	/// Modal dialog with a title and a message, answered with OK or with Yes/No. A click closes it
	/// and calls the handler with the selection. A dialog requested while another is open waits
	/// until that one is closed.
	/// </summary>
	public class MessageBox : UniqueComponent<MessageBox>
	{
		/// <summary>
		/// The button the user pressed.
		/// </summary>
		public enum Selected
		{
			Yes,
			No,
			Ok,
		}

		public delegate void EventHandler(Selected selected);

		/// <summary>
		/// One requested dialog.
		/// </summary>
		private class Request
		{
			public string Title;
			public string Message;
			public EventHandler Handler;
			public bool IsYesNo;
		}

		[SerializeField]
		private Text Title;

		[SerializeField]
		private Text Message;

		[SerializeField]
		private Button OkButton;

		[SerializeField]
		private Button YesButton;

		[SerializeField]
		private Button NoButton;

		[SerializeField]
		private GameObject Window;

		private Request Current { get; set; }

		private Queue<Request> Pending { get; set; }

		/// <summary>
		/// Whether a dialog is shown.
		/// </summary>
		public bool IsOpen { get { return this.Current != null; } }

		/// <summary>
		/// The title shown.
		/// </summary>
		public string TitleText { get { return this.Title.text; } }

		/// <summary>
		/// The message shown.
		/// </summary>
		public string MessageText { get { return this.Message.text; } }

		protected override void initialize()
		{
			base.initialize();

			this.Pending = new Queue<Request>();
			this.OkButton.onClick.AddListener(() => this.close(Selected.Ok));
			this.YesButton.onClick.AddListener(() => this.close(Selected.Yes));
			this.NoButton.onClick.AddListener(() => this.close(Selected.No));
			this.setVisible(false, false);
		}

		/// <summary>
		/// Shows a dialog with an OK button.
		/// </summary>
		public void confirm(string title, string message, EventHandler handler = null)
		{
			this.show(title, message, handler, false);
		}

		/// <summary>
		/// Shows a dialog with Yes and No buttons.
		/// </summary>
		public void yesNo(string title, string message, EventHandler handler)
		{
			this.show(title, message, handler, true);
		}

		/// <summary>
		/// Shows a dialog with Yes and No buttons when isYesNo is set, else with an OK button.
		/// </summary>
		public void show(string title, string message, EventHandler handler, bool isYesNo)
		{
			var request = new Request { Title = title, Message = message, Handler = handler, IsYesNo = isYesNo };

			if (this.IsOpen)
			{
				this.Pending.Enqueue(request);
			}
			else
			{
				this.open(request);
			}
		}

		private void open(Request request)
		{
			this.Current = request;
			this.Title.text = request.Title;
			this.Message.text = request.Message;
			this.setVisible(true, request.IsYesNo);
		}

		/// <summary>
		/// Closes the shown dialog (the next waiting one opens) and reports the selection to its
		/// handler.
		/// </summary>
		private void close(Selected selected)
		{
			var handler = this.Current.Handler;
			this.Current = null;

			if (this.Pending.Count > 0)
			{
				this.open(this.Pending.Dequeue());
			}
			else
			{
				this.setVisible(false, false);
			}

			if (handler != null)
			{
				handler(selected);
			}
		}

		private void setVisible(bool isOpen, bool isYesNo)
		{
			this.Window.SetActive(isOpen);
			this.Title.gameObject.SetActive(isOpen);
			this.Message.gameObject.SetActive(isOpen);
			this.OkButton.gameObject.SetActive(isOpen && !isYesNo);
			this.YesButton.gameObject.SetActive(isOpen && isYesNo);
			this.NoButton.gameObject.SetActive(isOpen && isYesNo);
		}
	}
}
