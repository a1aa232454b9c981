namespace Lorvobex.Language
{
	public enum Language
	{
		Indonesian,
		English
	}
}
