using System.Runtime.CompilerServices;

// The parts built on the core use its internal members, as the Mac build's single core did.
[assembly: InternalsVisibleTo("SelreVel.Studies")]
[assembly: InternalsVisibleTo("SelreVel.Charts")]
[assembly: InternalsVisibleTo("SelreVel.Quotes")]
[assembly: InternalsVisibleTo("SQLiteEntity")]
[assembly: InternalsVisibleTo("AGChartAdapter")]
[assembly: InternalsVisibleTo("Aspenmac")]
[assembly: InternalsVisibleTo("Aspen.Tests")]
[assembly: InternalsVisibleTo("AspenServer")]
