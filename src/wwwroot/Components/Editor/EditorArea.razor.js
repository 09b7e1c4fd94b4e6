// Drags the tabs of an editor area: over a tab bar to reorder or to move into the other group,
// over the other group's panels to move there, over the right or lower third of its own group's
// panels to split the editor. The area previews each place it is told of.
const listening = new Map();
const threshold = 4;

export function listen(area, dotnet) {
    let press = null;
    const groups = () => [...area.querySelectorAll(':scope > section[data-group]')];
    const tabsOf = section => [...section.querySelectorAll('[role=tab]')];

    const placeAt = (x, y) => {
        for (const section of groups()) {
            const box = section.getBoundingClientRect();
            if (x < box.left || x > box.right || y < box.top || y > box.bottom) continue;
            const group = Number(section.dataset.group);
            const bar = section.querySelector('[role=tablist]')?.getBoundingClientRect();
            if (bar && y <= bar.bottom) {
                // The final place among the bar's other tabs, the dragged one left out.
                const tabs = tabsOf(section).filter(tab => tab.dataset.key !== press.key);
                let index = tabs.findIndex(tab => {
                    const at = tab.getBoundingClientRect();
                    return x < at.left + at.width / 2;
                });
                if (index < 0) index = tabs.length;
                return [group === press.group ? 'tabs' : 'group', index];
            }
            if (group !== press.group) return ['group', -1];
            if (x > box.left + box.width * 2 / 3) return ['right', 0];
            if (y > box.top + box.height * 2 / 3) return ['down', 0];
            return ['tabs', press.index];
        }
        return ['none', 0];
    };

    const down = e => {
        const tab = e.target.closest('[role=tab]');
        const section = tab?.closest('section[data-group]');
        if (e.button !== 0 || !tab || section?.parentElement !== area || e.target.closest('button')) return;
        press = {
            group: Number(section.dataset.group), index: tabsOf(section).indexOf(tab), key: tab.dataset.key,
            x: e.clientX, y: e.clientY, dragging: false, place: null
        };
        document.addEventListener('pointermove', move);
        document.addEventListener('pointerup', up);
        document.addEventListener('pointercancel', cancel);
    };
    const move = e => {
        if (!press) return;
        if (!press.dragging) {
            if (Math.abs(e.clientX - press.x) < threshold && Math.abs(e.clientY - press.y) < threshold) return;
            press.dragging = true;
        }
        const [zone, index] = placeAt(e.clientX, e.clientY);
        const place = zone + ':' + index;
        if (place === press.place) return;
        press.place = place;
        dotnet.invokeMethodAsync('DragOverAsync', press.group, press.index, zone, index);
    };
    const stop = () => {
        document.removeEventListener('pointermove', move);
        document.removeEventListener('pointerup', up);
        document.removeEventListener('pointercancel', cancel);
        const done = press;
        press = null;
        return done;
    };
    const up = () => {
        const done = stop();
        if (!done?.dragging) return;
        // The click that ends a drag selects nothing.
        const swallow = e => e.stopPropagation();
        area.addEventListener('click', swallow, { capture: true, once: true });
        setTimeout(() => area.removeEventListener('click', swallow, { capture: true }));
        if (done.place && !done.place.startsWith('none')) dotnet.invokeMethodAsync('DropAsync');
        else dotnet.invokeMethodAsync('CancelDrag');
    };
    const cancel = () => {
        if (stop()?.dragging) dotnet.invokeMethodAsync('CancelDrag');
    };
    const escape = e => {
        if (e.key === 'Escape' && press) stop();
    };
    area.addEventListener('pointerdown', down);
    area.addEventListener('keydown', escape);
    listening.set(area, () => {
        stop();
        area.removeEventListener('pointerdown', down);
        area.removeEventListener('keydown', escape);
    });
}

// Resolves once the page has painted what was rendered before the call.
export function painted() {
    return new Promise(resolve => requestAnimationFrame(() => requestAnimationFrame(() => resolve())));
}

export function release(area) {
    listening.get(area)?.();
    listening.delete(area);
}
