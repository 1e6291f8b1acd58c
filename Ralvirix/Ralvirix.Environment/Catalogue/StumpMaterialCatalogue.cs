namespace Ralvirix.Environment.Catalogue;

/// <summary>
/// Known ids of the stump materials (plaster, hard-set with ceramic, ceramic only), as held by a material's KnownId.
/// </summary>
public static class StumpMaterialCatalogue
{
    public const int ID_GIPS = 1;
    public const int ID_HS_KERA = 2;
    public const int ID_KERA_ONLY = 3;
}
