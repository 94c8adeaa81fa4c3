// Stand-in for the commercial smart-tag framework (assembly AddinExpress.SmartTag), which can't be
// had here. Not the vendor's code: it has only the members the eDial plug-in uses, plus the calls
// a host (Office, here examples/SmartTagHost) makes: the recognizer class creates the plug-in's
// module (one per process), initialises it with the host's name, runs the recognizer smart tags
// on a text and hands back what they commit, and finalizes it; the action class runs an action
// on a recognized text. Registration writes the registry keys Office reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;

namespace AddinExpress.SmartTag
{
	public delegate void ADXSmartTagRecognize_EventHandler(object sender, ADXSmartTagRecognizeEventArgs e);
	public delegate void ADXSmartTagAction_EventHandler(object sender, ADXSmartTagActionEventArgs e);
	public delegate void ADXSmartTagInitialize_EventHandler(object sender, string applicationName);

	public enum ADXSmartTagKindType
	{
		stkRecognizer
	}

	/// <summary>
	/// Texts by locale ID.
	/// </summary>
	public class ADXLocalizedList
	{
		private readonly Dictionary<int, string> m_texts = new Dictionary<int, string>();

		public void Add(int lcid, string text)
		{
			m_texts[lcid] = text;
		}
	}

	/// <summary>
	/// A term a recognizer committed: its 1-based start in the text, its length and its text.
	/// </summary>
	public class ADXSmartTagTerm
	{
		public ADXSmartTag SmartTag;
		public int Start;
		public int Length;
		public string Text;
	}

	public class ADXSmartTagRecognizeEventArgs : EventArgs
	{
		private readonly ADXSmartTag m_tag;
		internal readonly List<ADXSmartTagTerm> Terms = new List<ADXSmartTagTerm>();

		internal ADXSmartTagRecognizeEventArgs(ADXSmartTag tag, string text)
		{
			m_tag = tag;
			Text = text;
		}

		public string Text { get; private set; }

		/// <summary>
		/// Commits the term at the 1-based start with the length.
		/// </summary>
		public void CommitProc(int start, int length)
		{
			if (start < 1 || length < 1 || start - 1 + length > Text.Length)
				throw new ArgumentOutOfRangeException("start");
			ADXSmartTagTerm term = new ADXSmartTagTerm();
			term.SmartTag = m_tag;
			term.Start = start;
			term.Length = length;
			term.Text = Text.Substring(start - 1, length);
			Terms.Add(term);
		}
	}

	public class ADXSmartTagActionEventArgs : EventArgs
	{
		internal ADXSmartTagActionEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	public class ADXSmartTagAction : Component
	{
		public string ADXTag;
		public ADXLocalizedList Caption;
		public event ADXSmartTagAction_EventHandler Click;

		public ADXSmartTagAction(IContainer container)
		{
			container.Add(this);
		}

		internal void OnClick(string text)
		{
			if (Click != null)
				Click(this, new ADXSmartTagActionEventArgs(text));
		}
	}

	public class ADXSmartTag : Component
	{
		public readonly List<ADXSmartTagAction> Actions = new List<ADXSmartTagAction>();
		public string ADXTag;
		public ADXSmartTagKindType Kind;
		public ADXLocalizedList Caption;
		public event ADXSmartTagRecognize_EventHandler Recognize;

		public ADXSmartTag(IContainer container)
		{
			container.Add(this);
		}

		internal IList<ADXSmartTagTerm> OnRecognize(string text)
		{
			ADXSmartTagRecognizeEventArgs e = new ADXSmartTagRecognizeEventArgs(this, text);
			if (Recognize != null)
				Recognize(this, e);
			return e.Terms;
		}
	}

	public class ADXSmartTagModule : Component
	{
		private const string SMART_TAG_KEY = @"Software\Microsoft\Office\Common\Smart Tag\";

		public string NamespaceURI;
		public ADXLocalizedList LibraryName;
		public ADXLocalizedList Description;
		public event EventHandler RecognizerFinalize;
		public event ADXSmartTagInitialize_EventHandler RecognizerInitialize;

		/// <summary>
		/// The module of this process, made by the first recognizer or action class.
		/// </summary>
		public static ADXSmartTagModule CurrentInstance { get; private set; }

		public virtual IContainer GetContainer()
		{
			return null;
		}

		internal static ADXSmartTagModule Get(Type moduleType)
		{
			if (CurrentInstance == null)
				CurrentInstance = (ADXSmartTagModule)Activator.CreateInstance(moduleType);
			return CurrentInstance;
		}

		internal IEnumerable<ADXSmartTag> SmartTags
		{
			get
			{
				foreach (IComponent c in GetContainer().Components)
					if (c is ADXSmartTag)
						yield return (ADXSmartTag)c;
			}
		}

		internal void Initialize(string applicationName)
		{
			if (RecognizerInitialize != null)
				RecognizerInitialize(this, applicationName);
		}

		internal void OnFinalize()
		{
			if (RecognizerFinalize != null)
				RecognizerFinalize(this, EventArgs.Empty);
			CurrentInstance = null;
		}

		/// <summary>
		/// Writes the keys by which Office finds the recognizer and the action classes.
		/// </summary>
		public static void ADXSmartTagRegister(Type moduleType, Type recognizerType, Type actionType)
		{
			Registry.CurrentUser.CreateSubKey(SMART_TAG_KEY + @"Recognizers\" + recognizerType.GUID.ToString("B")).SetValue("", recognizerType.FullName);
			Registry.CurrentUser.CreateSubKey(SMART_TAG_KEY + @"Actions\" + actionType.GUID.ToString("B")).SetValue("", actionType.FullName);
		}

		public static void ADXSmartTagUnregister(Type moduleType, Type recognizerType, Type actionType)
		{
			Registry.CurrentUser.DeleteSubKeyTree(SMART_TAG_KEY + @"Recognizers\" + recognizerType.GUID.ToString("B"), false);
			Registry.CurrentUser.DeleteSubKeyTree(SMART_TAG_KEY + @"Actions\" + actionType.GUID.ToString("B"), false);
		}
	}

	/// <summary>
	/// What Office loads to recognize terms.
	/// </summary>
	public class ADXSmartTagRecognizerImpl
	{
		private readonly ADXSmartTagModule m_module;

		public ADXSmartTagRecognizerImpl(Type moduleType)
		{
			m_module = ADXSmartTagModule.Get(moduleType);
		}

		public void SmartTagInitialize(string applicationName)
		{
			m_module.Initialize(applicationName);
		}

		/// <summary>
		/// Runs the recognizer smart tags on a text and returns what they committed.
		/// </summary>
		public IList<ADXSmartTagTerm> Recognize(string text)
		{
			List<ADXSmartTagTerm> terms = new List<ADXSmartTagTerm>();
			foreach (ADXSmartTag tag in m_module.SmartTags)
				if (tag.Kind == ADXSmartTagKindType.stkRecognizer)
					terms.AddRange(tag.OnRecognize(text));
			return terms;
		}

		public void SmartTagFinalize()
		{
			m_module.OnFinalize();
		}
	}

	/// <summary>
	/// What Office loads to run the actions of recognized terms.
	/// </summary>
	public class ADXSmartTagActionImpl
	{
		private readonly ADXSmartTagModule m_module;

		public ADXSmartTagActionImpl(Type moduleType)
		{
			m_module = ADXSmartTagModule.Get(moduleType);
		}

		/// <summary>
		/// Runs the action with the 1-based verb ID, counted over the smart tags' actions, on a term.
		/// </summary>
		public void InvokeVerb(int verbID, string text)
		{
			int verb = 0;
			foreach (ADXSmartTag tag in m_module.SmartTags)
				foreach (ADXSmartTagAction action in tag.Actions)
					if (++verb == verbID)
						action.OnClick(text);
		}
	}
}
