// The namespace of the data repository's transfer objects, named by TempDTOClases; the DTO classes of this
// project (WeaponDTO, FighterDTO, SquadronDTO, SKUDTO) live in the global namespace.
namespace Repository.DataTransferObjects
{
}
