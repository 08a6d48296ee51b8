// Stand-in for the maker's application framework QUAREFEN.Core (not available): areas as Settings.xml
// lists them, and the wizard steps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using QUAREFEN.Core.Dependency;

namespace QUAREFEN.Core.Client.Area
{
	public interface IAreaViewModel
	{
		string Name { get; set; }

		Uri GetResources();

		void OnShow();
	}

	public abstract class AreaViewModel : ViewModel, IAreaViewModel
	{
		public string Name { get; set; }

		public abstract Uri GetResources();

		public virtual void OnShow()
		{
		}
	}

	public interface IAreaReader
	{
		IAreaViewModel ReadMain();

		/// <summary>
		/// The child areas of parent's Area element, in the order Settings.xml lists them.
		/// </summary>
		IList<IAreaViewModel> ReadChildren(IAreaViewModel parent);
	}

	/// <summary>
	/// Reads the areas of Settings.xml: each is created through the resolver, given its Name, and its
	/// resources are added to the window.
	/// </summary>
	public class AreaReader : IAreaReader
	{
		readonly DependencyResolver resolver;

		public AreaReader(IDependencyResolver resolver)
		{
			this.resolver = (DependencyResolver)resolver;
		}

		XElement Settings => XElement.Parse(DefaultSettings.Get("Settings.xml"));

		public IAreaViewModel ReadMain() => Create(Settings.Element("Area"));

		public IList<IAreaViewModel> ReadChildren(IAreaViewModel parent)
		{
			XElement element = Settings.Descendants("Area").First(x => AreaType(x) == parent.GetType());
			return element.Elements("Area").Select(Create).ToList();
		}

		static Type AreaType(XElement element) => Type.GetType((string)element.Attribute("Type"), true);

		IAreaViewModel Create(XElement element)
		{
			var area = (IAreaViewModel)resolver.Get(AreaType(element));
			area.Name = (string)element.Attribute("Name");
			resolver.Get<IWindow>().AddResource(area.GetResources());
			return area;
		}
	}

	public abstract class WizardStepAreaViewModel : AreaViewModel
	{
		internal WizardStepListAreaViewModel StepList { get; set; }

		public virtual void OnActivate(WizardParameter parameter)
		{
		}

		protected void GoToNextStep(WizardParameter parameter) => StepList.Move(this, 1, parameter);

		protected void GoToPreviousStep() => GoToPreviousStep(WizardParameter.Create());

		protected void GoToPreviousStep(WizardParameter parameter) => StepList.Move(this, -1, parameter);
	}

	/// <summary>
	/// Reads its child areas on the first show; the WizardStepAreaViewModel children are its steps in
	/// order, and the first is activated.
	/// </summary>
	public abstract class WizardStepListAreaViewModel : AreaViewModel
	{
		readonly IAreaReader areaReader;
		IList<IAreaViewModel> children;
		List<WizardStepAreaViewModel> steps;
		WizardStepAreaViewModel current;

		protected WizardStepListAreaViewModel(IAreaReader areaReader)
		{
			this.areaReader = areaReader;
		}

		public override void OnShow()
		{
			if (children != null)
				return;
			children = areaReader.ReadChildren(this);
			steps = children.OfType<WizardStepAreaViewModel>().ToList();
			steps.ForEach(x => x.StepList = this);
			current = steps.FirstOrDefault();
			current?.OnActivate(WizardParameter.Create());
		}

		/// <summary>
		/// The shown child of that name: a child that is not a step, or the current step.
		/// </summary>
		protected IAreaViewModel Find(string name)
		{
			return children.FirstOrDefault(x => x.Name == name && (!(x is WizardStepAreaViewModel) || x == current));
		}

		internal void Move(WizardStepAreaViewModel from, int offset, WizardParameter parameter)
		{
			current = steps[steps.IndexOf(from) + offset];
			current.OnActivate(parameter);
			OnShow();
		}
	}
}
