"""Learns from DataRecorder's files how a level's parameters relate to its attempts.

Reads MaRiNo2D_Data/<value>.txt, a line an attempt, and saves a k-nearest-neighbours model on
standardised parameters to MaRiNo2D_Data/model.json: for each recorded attempt, how far its
attempts came from three and whether its end was reached.
"""
import json
import os
import sys

DATA = "MaRiNo2D_Data"
PARAMETERS = ["averageWidths", "averageHeights", "RectNumber", "minPrefabDistance", "numGoodPrefabs",
              "numBadPrefabs", "averageDistanceGood", "averageDistanceBad", "PathfindingObstacles",
              "numberOfEnemies", "MinX", "MaxX", "MinY", "MaxY"]


def read_values(name):
    path = os.path.join(DATA, name + ".txt")
    if not os.path.exists(path):
        return []
    with open(path) as values:
        return [float(line) for line in values if line.strip()]


def main():
    columns = [read_values(name) for name in PARAMETERS]
    attempts = read_values("NumAttempts")
    finished = read_values("EndTriggerReached")
    count = min(len(values) for values in columns + [attempts, finished])
    if count == 0:
        print("No recorded attempts in " + DATA + "; nothing to learn from.")
        return 1

    rows = [[column[i] for column in columns] for i in range(count)]
    means = [sum(column[:count]) / count for column in columns]
    deviations = [(sum((v - m) ** 2 for v in column[:count]) / count) ** 0.5 or 1.0 for column, m in zip(columns, means)]
    model = {
        "parameters": PARAMETERS,
        "means": means,
        "deviations": deviations,
        "minimums": [min(column[:count]) for column in columns],
        "maximums": [max(column[:count]) for column in columns],
        "points": [[(v - m) / d for v, m, d in zip(row, means, deviations)] for row in rows],
        "distanceFromThree": [abs(a - 3) for a in attempts[:count]],
        "finished": finished[:count],
    }
    with open(os.path.join(DATA, "model.json"), "w") as out:
        json.dump(model, out)
    print("Trained on %d attempts." % count)
    return 0


if __name__ == "__main__":
    sys.exit(main())
