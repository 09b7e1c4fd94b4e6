// The project list's keys move the selection, not the list's scroll; the selected row is scrolled
// into view, and when virtualized away, its place is scrolled to first.
const kept = new WeakMap();
const moving = new Set(["ArrowUp", "ArrowDown", "Home", "End", "PageUp", "PageDown", " "]);
const lineHeight = 48;

export function keep(list) {
    const press = event => {
        if (event.target === list && moving.has(event.key)) {
            event.preventDefault();
        }
    };
    list.addEventListener("keydown", press);
    kept.set(list, press);
}

export function reveal(list, activeId, index, count) {
    const row = document.getElementById(activeId);
    if (row && list.contains(row)) {
        row.scrollIntoView({ block: "nearest" });
        return true;
    }
    if (index >= 0 && index < count) {
        list.scrollTop = Math.max(0, index * lineHeight - (list.clientHeight - lineHeight) / 2);
    }
    return false;
}

export function release(list) {
    const press = kept.get(list);
    if (press) {
        list.removeEventListener("keydown", press);
        kept.delete(list);
    }
}
