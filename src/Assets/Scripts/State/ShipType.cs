/// <summary>
/// Ship classes. Each faction's classes run from the smallest to the largest; a flagship class follows the
/// largest ordinary class that it unlocks. Values start at 1: tables are indexed by (int)type - 1.
/// </summary>
public enum ShipType {
	// Coalition
	Light = 1,
	Medium,
	Heavy,
	Victory,
	// Nautilid
	NautilidScout,
	NautilidWarrior,
	NautilidHiveMother,
	BioNautilidBoss,
	// Remnant
	RemnantFrigate,
	RemnantCruiser,
	// carried by ships
	Drone,
	DroneSquadron,
	// the training target
	VoluntaryTutor
}
