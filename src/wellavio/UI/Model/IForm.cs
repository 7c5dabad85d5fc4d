namespace wellavio.UI.Model
{
	/// <summary>Marks a form that FormCreator may load.</summary>
	public interface IForm
	{
	}
}

namespace wellavio.Util
{
}
