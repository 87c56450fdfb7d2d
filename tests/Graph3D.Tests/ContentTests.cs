using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xFunc.Maths.Renderer;
using Xunit;

public class ContentTests
{
    // Loads every asset the code loads from the built Content folder, as the game does.
    [Fact]
    public void EveryAssetLoadsAsTheCodeUsesIt() => GameThread.Run(() =>
    {
        using var game = new Game();
        new GraphicsDeviceManager(game);
        game.Content.RootDirectory = "Content";
        game.RunOneFrame();

        Fonts.LoadContent(game.Content);
        Textures.LoadContent(game.Content);
        Assert.All(new[] { Fonts.Math, Fonts.Symbol, Fonts.Large }, f => Assert.NotNull(f.DefaultCharacter));

        // bg_button is drawn tinted as a solid fill, also through the source rectangle (0,55,10,10).
        var button = new Color[Textures.Background.Width * Textures.Background.Height];
        Textures.Background.GetData(button);
        Assert.True(Textures.Background.Width >= 10 && Textures.Background.Height >= 65);
        Assert.All(button, c => Assert.Equal(Color.White, c));
        Assert.True(Textures.Bracket.Width >= 66 && Textures.Bracket.Height >= 98);
        Assert.True(Textures.RootPart.Width >= 50 && Textures.RootPart.Height >= 55);
        Assert.NotNull(game.Content.Load<Texture2D>("Background"));
        Assert.NotNull(game.Content.Load<Texture2D>("VisualGraph3D"));

        // ModelExtensions.Draw casts every effect to BasicEffect.
        foreach (var name in new[] { "X", "Y", "Z", "Minus" }.Concat(Enumerable.Range(0, 10).Select(i => i.ToString())))
        {
            var model = game.Content.Load<Model>(name);
            Assert.NotEmpty(model.Meshes);
            Assert.All(model.Meshes.SelectMany(m => m.Effects), e => Assert.IsType<BasicEffect>(e));
        }
    });
}
