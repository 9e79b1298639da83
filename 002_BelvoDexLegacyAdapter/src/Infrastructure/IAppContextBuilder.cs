using BelvoDex.Contracts.Common;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>Construye el objeto COM de sesión (<c>core.AppContext</c>) de un contexto ERP.</summary>
internal interface IAppContextBuilder
{
    object Build(IErpContext context);
}
