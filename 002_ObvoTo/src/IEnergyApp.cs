/// <summary>
/// The platform's saved energy pool: EnergyDelay seconds per energy up to MaxPoolEnergy.
/// </summary>
public interface IEnergyApp {
	bool Notification { get; set; }
	int EnergyDelay { get; }
	int Count { get; }
	long LastIncrementTime { get; set; }
	int MaxPoolEnergy { get; set; }
	void Add(int n);
	void Load();
	void Save();
}
