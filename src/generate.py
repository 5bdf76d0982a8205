"""Writes MaRiNo2D_Data/playable_levels.csv from the model that train.py saved.

Draws random levels within the recorded ranges of each parameter, predicts each with its k nearest
recorded attempts, and keeps the ones predicted nearest three attempts and likeliest finished first.
"""
import json
import os
import random
import sys

DATA = "MaRiNo2D_Data"
CANDIDATES = 200
KEPT = 20
NEIGHBOURS = 5
# Counts and bounds are whole numbers; the widths, heights and distances are not.
WHOLE = {"RectNumber", "numGoodPrefabs", "numBadPrefabs", "PathfindingObstacles", "numberOfEnemies",
         "MinX", "MaxX", "MinY", "MaxY"}


def predict(model, level):
    point = [(v - m) / d for v, m, d in zip(level, model["means"], model["deviations"])]
    distances = sorted(
        (sum((a - b) ** 2 for a, b in zip(point, known)), i) for i, known in enumerate(model["points"]))
    nearest = [i for _, i in distances[:NEIGHBOURS]]
    distance_from_three = sum(model["distanceFromThree"][i] for i in nearest) / len(nearest)
    finished = sum(model["finished"][i] for i in nearest) / len(nearest)
    return distance_from_three, -finished


def main():
    path = os.path.join(DATA, "model.json")
    if not os.path.exists(path):
        print("No model at " + path + "; run train.py first.")
        return 1
    with open(path) as source:
        model = json.load(source)

    candidates = []
    for _ in range(CANDIDATES):
        level = []
        for name, low, high in zip(model["parameters"], model["minimums"], model["maximums"]):
            value = random.uniform(low, high)
            level.append(round(value) if name in WHOLE else round(value, 2))
        candidates.append(level)
    candidates.sort(key=lambda level: predict(model, level))

    with open(os.path.join(DATA, "playable_levels.csv"), "w") as out:
        out.write(";".join(model["parameters"]) + "\n")
        for level in candidates[:KEPT]:
            out.write(";".join(str(value) for value in level) + "\n")
    print("Wrote %d levels to %s." % (KEPT, os.path.join(DATA, "playable_levels.csv")))
    return 0


if __name__ == "__main__":
    sys.exit(main())
