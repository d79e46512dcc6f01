/*
 * Produces a repeatable sequence of pseudo-random doubles from an integer seed. The constructor
 * fills results with the seed and calls Init. Init mixes a fixed constant through four scrambling
 * rounds, folds in results and then memory to fill memory, and runs a first Generate. Generate
 * refills all 16 results from memory, accumulator, lastResult and counter. NextUInt hands them out
 * from index 15 down to 0 and calls Generate again when the batch is spent. All state is uint, so
 * sums and shifts wrap modulo 2^32.
 */
namespace ChartDirector.Internal
{
	internal class RandomGenerator
	{
		private const int SizeLog = 4;
		private const int Size = 16;
		/// <summary>
		/// x &amp; 60 keeps bits 2–5; shifted right by 2, the value indexes memory 0–15.
		/// </summary>
		private const int IndexMask = 60;
		private uint remaining;
		private uint[] results;
		private uint[] memory;
		private uint accumulator;
		private uint lastResult;
		private uint counter;

		/// <summary>
		/// All 16 seed slots hold the same seed. accumulator, lastResult and counter start at 0.
		/// </summary>
		internal RandomGenerator(int seed)
		{
			memory = new uint[16];
			results = new uint[16];
			for (int i = 0; i < results.Length; ++i)
			{
				results[i] = (uint) seed;
			}
			Init(true);
		}

		private void Generate()
		{
			// counter advances once per batch and is added into lastResult before the 16-step
			// loop.
			counter = counter + 1;
			lastResult = lastResult + counter;
			for (int i = 0; i < 16; i++)
			{
				uint x = memory[i];
				// The shift applied to accumulator cycles with i: left 13, right 6, left 2, right
				// 16.
				switch (i & 3)
				{
					case 0:
					{
						accumulator ^= accumulator << 13;
						break;
					}
					case 1:
					{
						accumulator ^= accumulator >> 6;
						break;
					}
					case 2:
					{
						accumulator ^= accumulator << 2;
						break;
					}
					case 3:
					{
						accumulator ^= accumulator >> 16;
						break;
					}
				}
				// (i + 8) & 15 reads the slot half the array away: i 3 reads slot 11, and i 10
				// reads slot 2.
				accumulator = accumulator + memory[i + 8 & 15];
				// y takes an index from bits 2–5 of the old slot value x. The result then takes an
				// index from bits 6–9 of y, and each result becomes lastResult for the next step.
				uint y = memory[(int) (x & IndexMask) >> 2] + accumulator + lastResult;
				memory[i] = y;
				uint result = memory[(int) ((y >> 4) & IndexMask) >> 2] + x;
				lastResult = result;
				results[i] = result;
			}
		}

		private void Init(bool useSeed)
		{
			uint golden = 2654435769u;
			uint x0, x1, x2, x3, x4, x5, x6, x7;
			x7 = golden;
			x6 = golden;
			x5 = golden;
			x4 = golden;
			x3 = golden;
			x2 = golden;
			x1 = golden;
			x0 = golden;
			// Four rounds scramble the eight words, which all start from the same constant, before
			// any seed data is mixed in.
			for (int round = 0; round < 4; ++round)
			{
				x0 ^= x1 << 11;
				x3 += x0;
				x1 += x2;
				x1 ^= x2 >> 2;
				x4 += x1;
				x2 += x3;
				x2 ^= x3 << 8;
				x5 += x2;
				x3 += x4;
				x3 ^= x4 >> 16;
				x6 += x3;
				x4 += x5;
				x4 ^= x5 << 10;
				x7 += x4;
				x5 += x6;
				x5 ^= x6 >> 4;
				x0 += x5;
				x6 += x7;
				x6 ^= x7 << 8;
				x1 += x6;
				x7 += x0;
				x7 ^= x0 >> 9;
				x2 += x7;
				x0 += x1;
			}
			// Runs two passes of eight words each: seed words are added and mixed, then written to
			// memory[0..7] and then memory[8..15].
			for (int i = 0; i < 16; i += 8)
			{
				if (useSeed)
				{
					x0 += results[i];
					x1 += results[i + 1];
					x2 += results[i + 2];
					x3 += results[i + 3];
					x4 += results[i + 4];
					x5 += results[i + 5];
					x6 += results[i + 6];
					x7 += results[i + 7];
				}
				x0 ^= x1 << 11;
				x3 += x0;
				x1 += x2;
				x1 ^= x2 >> 2;
				x4 += x1;
				x2 += x3;
				x2 ^= x3 << 8;
				x5 += x2;
				x3 += x4;
				x3 ^= x4 >> 16;
				x6 += x3;
				x4 += x5;
				x4 ^= x5 << 10;
				x7 += x4;
				x5 += x6;
				x5 ^= x6 >> 4;
				x0 += x5;
				x6 += x7;
				x6 ^= x7 << 8;
				x1 += x6;
				x7 += x0;
				x7 ^= x0 >> 9;
				x2 += x7;
				x0 += x1;
				memory[i] = x0;
				memory[i + 1] = x1;
				memory[i + 2] = x2;
				memory[i + 3] = x3;
				memory[i + 4] = x4;
				memory[i + 5] = x5;
				memory[i + 6] = x6;
				memory[i + 7] = x7;
			}
			if (useSeed)
			{
				// A second pass adds memory back into the running words, so every memory slot
				// depends on both halves of the seed.
				for (int j = 0; j < 16; j += 8)
				{
					x0 += memory[j];
					x1 += memory[j + 1];
					x2 += memory[j + 2];
					x3 += memory[j + 3];
					x4 += memory[j + 4];
					x5 += memory[j + 5];
					x6 += memory[j + 6];
					x7 += memory[j + 7];
					x0 ^= x1 << 11;
					x3 += x0;
					x1 += x2;
					x1 ^= x2 >> 2;
					x4 += x1;
					x2 += x3;
					x2 ^= x3 << 8;
					x5 += x2;
					x3 += x4;
					x3 ^= x4 >> 16;
					x6 += x3;
					x4 += x5;
					x4 ^= x5 << 10;
					x7 += x4;
					x5 += x6;
					x5 ^= x6 >> 4;
					x0 += x5;
					x6 += x7;
					x6 ^= x7 << 8;
					x1 += x6;
					x7 += x0;
					x7 ^= x0 >> 9;
					x2 += x7;
					x0 += x1;
					memory[j] = x0;
					memory[j + 1] = x1;
					memory[j + 2] = x2;
					memory[j + 3] = x3;
					memory[j + 4] = x4;
					memory[j + 5] = x5;
					memory[j + 6] = x6;
					memory[j + 7] = x7;
				}
			}
			// Setting remaining to 16 lets the first NextUInt return results[15] without
			// regenerating.
			Generate();
			remaining = 16;
		}

		private uint NextUInt()
		{
			// Post-decrement: when remaining reaches 0, a new batch is made and remaining is set
			// to 15. Each batch therefore yields 16 values, indices 15 down to 0.
			if (remaining-- == 0)
			{
				Generate();
				remaining = 15;
			}
			return results[(int) remaining];
		}

		internal double NextDouble(double range)
		{
			// Dividing by 2^32 − 1 maps 0 to 0 and uint.MaxValue to exactly range, so both ends of
			// [0, range] can occur.
			return (double) NextUInt() / 4294967295.0 * range;
		}
	} // RandomGenerator
} // ChartDirector.Internal
