using System;

namespace GarriTec
{
    /// <summary>
    /// Wardrobe choices as the look editor lists them. The index of a choice is the value stored
    /// in LookData, so each table follows the field it sets (see HeroArt.Style(LookData)). Names
    /// are Russian literals; the UI passes them through L().
    /// </summary>
    public static class CharacterArt
    {
        public readonly struct Choice
        {
            public readonly string name;
            public Choice(string name) { this.name = name; }
        }

        static Choice[] Of(params string[] names) => Array.ConvertAll(names, n => new Choice(n));

        /// <summary>body: 1 is the girl (skirt and lashes by default), 0 the boy.</summary>
        public static readonly Choice[] BodyColors = Of("Парень", "Девушка");

        /// <summary>hairstyle: 4 bits, in the order of HeroSprites.Hair and HairFront (11 styles).</summary>
        public static readonly Choice[] HairColors = Of("Растрёпанная", "Короткая", "Волны", "Хвост", "Локон",
            "Пышная", "Хвостики", "Вихры", "Чёлка", "Длинные", "Пучок");

        /// <summary>top: HeroArt.Top, 0..6.</summary>
        public static readonly Choice[] TopColors = Of("Рубашка", "Футболка", "Свитер", "Худи", "Платье", "Сарафан", "Комбинезон");

        /// <summary>pattern: the cases of HeroArt.Patterned, 0..4 (HeroArt.Patterns).</summary>
        public static readonly Choice[] PatternColors = Of("Без узора", "Полоска", "Горошек", "Рогожка", "Цветочки");

        /// <summary>bottom: 0 follows the body, else HeroArt.Bottom + 1.</summary>
        public static readonly Choice[] BottomColors = Of("По фигуре", "Брюки", "Юбка", "Шорты");

        /// <summary>eyes: HeroArt.EyeColors, 0..4.</summary>
        public static readonly Choice[] EyeColors = Of("Тёмные", "Карие", "Голубые", "Зелёные", "Серые");

        /// <summary>lashes: 0 follows the body, 1 on, 2 off.</summary>
        public static readonly Choice[] LashColors = Of("По фигуре", "Густые", "Без");

        /// <summary>acc: HeroArt.Acc, 0..6 (HeroArt.Accs).</summary>
        public static readonly Choice[] Accessories = Of("Нет", "Бант", "Цветок", "Шарф", "Бусы", "Сумка", "Рюкзак");

        /// <summary>glasses: 0 none, 1 round glasses, 2 shades (what HeroArt draws).</summary>
        public static readonly string[] EyewearNames = { "Без очков", "Очки", "Тёмные очки" };
    }
}
