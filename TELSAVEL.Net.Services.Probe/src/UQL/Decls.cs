namespace TELSAVEL.Net.Services.Probe.UQL {
	/// <summary>
	/// What a Var holds: its Integer or its Reference field.
	/// </summary>
	public enum eTypeTag {
		Integer,
		Reference
	}

	/// <summary>
	/// Ingredient kinds of a recipe request; the code names none yet.
	/// </summary>
	public enum eIngredient {
	}
}
