/*
 * Pairs a checklist element with its group to build a label of the group title cut to 32
 * characters plus the element index. Equality and hashing use only the element.
 */
using LorraVo.Core;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Resources2;

namespace LorraVo.Presentation.Checklist.ViewModel
{
	public class ElementAndGroup : NotifyPropertyChangedImpl
	{
		private BaseElementViewModel _element;

		private GroupViewModel _group;

		public BaseElementViewModel Element
		{
			get
			{
				return _element;
			}
			set
			{
				_element = value;
			}
		}

		public GroupViewModel Group
		{
			get
			{
				return _group;
			}
			set
			{
				_group = value;
			}
		}

		public string DisplayName
		{
			get
			{
				// Group and Element must both be set before this is read.
				return
					$"{Group.Title.Truncate(32)} - {Element.ElementIndex}";
			}
		}

		/// <summary>
		/// The setters raise no change notice, so callers call this after changing Element or
		/// Group.
		/// </summary>
		public void RaiseDisplayNameChanged()
		{
			base.RaisePropertyChanged(StringTable.Nx1nXtn1ZX(36002));
		}

		protected bool Equals(ElementAndGroup other)
		{
			return object.Equals(Element, other.Element);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			// An exact type match is required, so subclass instances never equal base instances.
			return obj.GetType() == GetType() && Equals((ElementAndGroup)obj);
		}

		public override int GetHashCode()
		{
			if (Element == null)
			{
				return 0;
			}
			return Element.GetHashCode();
		}
	}
}
