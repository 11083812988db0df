/*
 * Hands the command-line arguments and a FileConnector built on persons.json to Manager.Run.
 */
namespace VShortCut.Connector {
	class Program {
		static void Main(string[] args) => Manager.Run(args, new FileConnector("persons.json"));
	}
}
