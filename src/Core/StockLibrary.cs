/*
 * Records describing stock clips, whose Make function turns two integers and a channel identity
 * into a recipe of three strings.
 */
namespace BeeldKist.Core;

public sealed record StockIdentity(string Channel, string Handle, string Website);

public sealed record StockRecipe(string Background, string Ass, string Audio);

public sealed record StockClip(string Name, StockKind Kind, string Description,
    double Length, Func<int, int, StockIdentity, StockRecipe> Make);
