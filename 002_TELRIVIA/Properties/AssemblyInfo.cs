using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MLComponent.Tests")]
