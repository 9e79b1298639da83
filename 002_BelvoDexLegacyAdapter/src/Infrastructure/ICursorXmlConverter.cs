using BelvoDex.Contracts.Contabilidad;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>Serializa partidas al XML de cursor que espera VFP.</summary>
internal interface ICursorXmlConverter
{
    string PartidasToVfpXml(IReadOnlyList<PartidaAsiento> partidas);
}
