// Stand-in for the NDesk.Options library, which no registry serves: hands on to Mono.Options, its successor.
namespace NDesk.Options
{
	public class OptionSet : Mono.Options.OptionSet
	{
	}
}
