namespace OilCabinet;

// Textes affichés au joueur.
internal static class CabinetText
{
    internal const string PlacementTitle = "Placement de l'armoire à huile";
    // Two lines for the 448 px label; CabinetPlacement.Draw adds the pose line below.
    internal const string Controls = "Flèches : déplacer   PgPréc/PgSuiv : hauteur   F7/F8 : tourner\n"
        + "Maj : pas fin   F9 : enregistrer   F10 : recharger";
    internal const string StashTitle = "Armoire à huile (clic droit : un seul, Échap : fermer)";
}
